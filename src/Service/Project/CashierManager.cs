/*
 * Routes payment transaction records by terminal role: the main terminal creates and reads them in
 * local storage, any other terminal sends and fetches them through the external operation service.
 * The role is read once from host terminal settings at construction.
 */
using System;
using Brarovo.Front.Api.EfstaFr.Interfaces;
using Brarovo.Front.Api.EfstaFr.LocalStorage;

namespace Brarovo.Front.Api.EfstaFr.Service.Project
{
    internal class CashierManager : ICashierManager
    {
        private IExternalOperation _externalOperation;
        private IStorage _storage;

        private readonly bool _isMainTerminal;

        public CashierManager(
            IPluginContextWrapper pluginContextWrapper,
            IExternalOperation externalOperation,
            IStorage storage)
        {
            _externalOperation = externalOperation;
            _storage = storage;
            // Read once, so a role change in host settings is not seen by an existing instance.
            _isMainTerminal = pluginContextWrapper.Operation.GetHostTerminalSettings().IsMainTerminal;
        }

        public void SaveTransaction(Guid orderId, string transactionInfo, string documentJson)
        {
            var newItem = new PaymentTransactionEntityItem(orderId, transactionInfo, documentJson);
            if (_isMainTerminal)
            {
                _storage.CreatePaymentTransaction(newItem);
            }
            else
            {
                // A non-main terminal does not write locally here; the item goes to the external
                // operation instead.
                _externalOperation.SendPaymentTransaction(newItem);
            }
        }

        public PaymentTransactionEntityItem TryGetPaymentTransaction(Guid orderId)
        {
            if (_isMainTerminal)
            {
                return _storage.TryGetPaymentTransaction(orderId);
            }

            return _externalOperation.GetPaymentTransactionByOrderId(orderId);
        }
    }
}
