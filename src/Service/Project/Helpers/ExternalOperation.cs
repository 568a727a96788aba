/*
 * Carries payment-transaction records between cash terminals as UTF-8 JSON through the host's
 * external operations. A lookup sends the order Guid's bytes to the main terminal under the get
 * operation, and that terminal's handler answers from local storage. A save handled on the main
 * terminal is written to storage. A save handled on any other terminal is forwarded to the main
 * terminal under the save operation. Remote failures are logged rather than thrown.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text;
using Newtonsoft.Json;
using Brarovo.Front.Api.EfstaFr.Extension;
using Brarovo.Front.Api.EfstaFr.Interfaces;
using Brarovo.Front.Api.EfstaFr.LocalStorage;

namespace Brarovo.Front.Api.EfstaFr.Service.Project.Helpers
{
    internal class ExternalOperation : IExternalOperation
    {
        private readonly bool _isMainTerminal;
        private readonly IStorage _storage;

        /// <summary>
        /// The terminal role is read once here and decides how every later save is routed.
        /// </summary>
        public ExternalOperation(IStorage storage, IPluginContextWrapper pluginContextWrapper) {
            _isMainTerminal = pluginContextWrapper.Operation.GetHostTerminalSettings().IsMainTerminal;
            _storage = storage;
        }

        public string OperationNameGetData { get; } = "EFST-FR_get_db_data";
        public string OperationNameSaveData { get; } = "EFST-FR_save_db_data";

        /// <summary>
        /// Get handler: args.data must carry the 16 bytes of an order Guid, as sent by
        /// GetPaymentTransactionByOrderId. A stored record is answered as JSON bytes and a missing
        /// one as null.
        /// </summary>
        public byte[] SendPaymentTransaction((byte[]? data, string id, int scheduledDatabase, Guid processId) args) {
            var orderId = new Guid(args.data!);

            var transaction = _storage.TryGetPaymentTransaction(orderId);

            if (transaction != null)
            {
                return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(transaction));
            }

            return null!;
        }

        /// <summary>
        /// An empty reply, a failed call or unreadable JSON all give null, the last two after
        /// logging, so callers must check for null.
        /// </summary>
        public PaymentTransactionEntityItem GetPaymentTransactionByOrderId(Guid orderId) {
            PaymentTransactionEntityItem? transaction = null;

            try
            {
                var result = SendGetDataFromMainTerminal(orderId.ToByteArray(), OperationNameGetData);

                if (string.IsNullOrEmpty(result))
                {
                    return transaction!;
                }

                transaction = JsonConvert.DeserializeObject<PaymentTransactionEntityItem>(result);
            }
            catch (Exception e)
            {
                PluginLog.DebugError(PluginContext.Log, "ERROR", e);
            }

            return transaction!;
        }

        /// <summary>
        /// Save handler: a payload that deserializes to null is dropped, and the return value is
        /// null on every path.
        /// </summary>
        public byte[] SavePaymentTransaction((byte[] data, string id, int scheduledDatabase, Guid processId) args) {
            var transaction = JsonConvert.DeserializeObject<PaymentTransactionEntityItem>(
                Encoding.UTF8.GetString(args.data, 0, args.data.Length));

            if (transaction == null)
            {
                return null!;
            }

            // Only the main terminal writes to storage; any other terminal relays the record to
            // it.
            if (!_isMainTerminal)
            {
                SendPaymentTransaction(transaction);
                return null!;
            }

            _storage.CreatePaymentTransaction(transaction);

            return null!;
        }

        public void SendPaymentTransaction(PaymentTransactionEntityItem newPaymentTransaction) {
            try
            {
                SendGetDataFromMainTerminal(Encoding.UTF8.GetBytes(
                        JsonConvert.SerializeObject(newPaymentTransaction)),
                    OperationNameSaveData);
            }
            catch (Exception e)
            {
                PluginLog.DebugError(PluginContext.Log, "ERROR", e);
            }
        }

        /// <summary>
        /// The operation name is passed as both string arguments, and the reply is decoded as UTF-8
        /// and logged in full before it is returned.
        /// </summary>
        private static string SendGetDataFromMainTerminal(byte[] data, string operation) {
            var main = PluginContext.Operations.GetHostTerminalsGroup().MainTerminal;

            var result = PluginContext.Operations.CallExternalOperation(
                EfstaFrPlugin.ModuleId,
                operation,
                operation,
                data,
                main);

            var resultString = Encoding.UTF8.GetString(result, 0, result.Length);
            PluginLog.DebugInfo(PluginContext.Log, "resultString is", resultString);

            return resultString;
        }
    }
}
