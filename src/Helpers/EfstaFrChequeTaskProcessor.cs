/*
 * Supplies the plugin's cheque task hook object, a single shared instance that the plugin helpers
 * hand to the host through RegisterChequeTaskProcessor. Hooks run before and after cheques,
 * corrections, sessions, pay-ins, pay-outs and X and Z reports. Only the pre-cheque hook does any
 * work: it records the past order id of the order being printed in the host's custom data store.
 * Every other hook is empty or returns null.
 */
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.EfstaFr.Helpers
{
    internal class EfstaFrChequeTaskProcessor : IChequeTaskProcessor
    {
        /// <summary>
        /// Backing field for Instance, which stays null until Instance is first read.
        /// </summary>
        private static IChequeTaskProcessor instance;

        public static IChequeTaskProcessor Instance
        {
            get
            {
                // Creates the processor on first access and returns that same object on every
                // later read, so registration and any other use refer to one instance.
                return instance ?? (instance = new EfstaFrChequeTaskProcessor());
            }
        }

        /// <summary>
        /// Reports this processor to the host as not primary.
        /// </summary>
        public bool IsPrimary => false;

        public void AfterDoChequeAction(ChequeTask chequeTask, PostResult result, ICashRegisterInfo device,
            IOperationService operationService, IViewManager viewManager)
        {
        }

        public void AfterDoFfd11CorrectionOnPaymentOrderAction(Ffd11CorrectionTask correctionTask, PostResult result, ICashRegisterInfo device, IViewManager viewManager)
        {
        }

        public void AfterOpenSession(ICashRegisterInfo device, PostResult result, IViewManager viewManager)
        {
        }

        public void AfterPayIn(ICashRegisterInfo device, decimal sum, PostResult result, IViewManager viewManager)
        {
        }

        public void AfterPayOut(ICashRegisterInfo device, decimal sum, PostResult result, IViewManager viewManager)
        {
        }

        public void AfterXReport(ICashRegisterInfo device, PostResult result, IViewManager viewManager)
        {
        }

        public void AfterZReport(ICashRegisterInfo device, PostResult result, IUser authUser, IViewManager viewManager)
        {
        }

        public BeforeDoChequeActionResult BeforeDoChequeAction(ChequeTask chequeTask, ICashRegisterInfo device,
            CashRegisterChequeExtensions chequeExtensions, IViewManager viewManager)
        {
            // The key is the LastOrderIdKey prefix joined directly to the cheque's OrderId, so
            // each order gets its own entry and a repeated cheque for the same order overwrites
            // it. The stored value is the past order id as text.
            PluginContext.Operations.AddOrUpdateCustomData($"{EfstaFrCashRegister.LastOrderIdKey}{chequeTask.OrderId}", chequeExtensions.PastOrderId.ToString());
            // Returns null after storing, so no BeforeDoChequeActionResult is passed back to the
            // host.
            return null;
        }

        public BeforeDoChequeActionResult BeforeDoFfd11CorrectionOnPaymentOrderAction(Ffd11CorrectionTask correctionTask, ICashRegisterInfo device, IViewManager viewManager)
        {
            // Corrections get no pre-processing here; the result is always null.
            return null;
        }

        public void BeforeOpenSession(ICashRegisterInfo device, IUser authUser, IViewManager viewManager)
        {
        }

        public void BeforePayIn(ICashRegisterInfo device, decimal sumToPayIn, bool isCloseSession, IUser cashier, IViewManager viewManager)
        {
        }

        public void BeforePayOut(ICashRegisterInfo device, decimal availableSum, ref decimal sumToPayOut, bool isCloseSession, IUser cashier, IViewManager viewManager)
        {
        }

        public void BeforeXReport(ICashRegisterInfo device, IUser authUser, IViewManager viewManager)
        {
        }

        public void BeforeZReport(ICashRegisterInfo device, decimal cashRest, IUser authUser, IViewManager viewManager)
        {
        }
    }
}
