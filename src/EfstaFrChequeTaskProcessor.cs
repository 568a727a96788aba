/*
 * Hooks into the host's cheque-task pipeline as a non-primary processor. The only hook that does
 * anything is BeforeDoChequeAction, which saves a cheque's past order id as custom data under
 * LastOrderIdKey followed by the task's order id. EfstaFrCashRegister.DoCheque reads that value
 * back when the task's order id doesn't resolve to an order. Every other before and after hook is
 * empty.
 */
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.UI;
using Brarovo.Front.Api.EfstaFr.Helpers;

namespace Brarovo.Front.Api.EfstaFr
{
    internal class EfstaFrChequeTaskProcessor : IChequeTaskProcessor
    {
        private static IChequeTaskProcessor instance;

        /// <summary>
        /// Creates the instance lazily on first access and reuses it afterwards.
        /// </summary>
        public static IChequeTaskProcessor Instance => instance ?? (instance = new EfstaFrChequeTaskProcessor());

        public bool IsPrimary => false;

        public void AfterDoChequeAction(ChequeTask chequeTask, PostResult result, ICashRegisterInfo device, IViewManager viewManager)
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

        public BeforeDoChequeActionResult BeforeDoChequeAction(ChequeTask chequeTask, ICashRegisterInfo device, CashRegisterChequeExtensions chequeExtensions, IViewManager viewManager)
        {
            // The key is the prefix followed by the task's order id, and the value is PastOrderId
            // as text. DoCheque rebuilds the same key and parses the value with new Guid. Writing
            // the data again for the same order id overwrites it.
            PluginContext.Operations.AddOrUpdateCustomData($"{EfstaFrCashRegister.LastOrderIdKey}{chequeTask.OrderId}", chequeExtensions.PastOrderId.ToString());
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
