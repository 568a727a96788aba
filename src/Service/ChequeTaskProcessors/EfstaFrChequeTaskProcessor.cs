/*
 * Records the previous order id before each cheque action, under a custom data key built from that
 * cheque's order id. Every other hook is empty. The two Before hooks that return a result return
 * null.
 */
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.EfstaFr.Service.CashRegister;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.EfstaFr.Service.ChequeTaskProcessors
{
    class EfstaFrChequeTaskProcessor : IChequeTaskProcessor
    {
        public bool IsPrimary => false;

        public void AfterDoChequeAction(ChequeTask chequeTask, PostResult result, ICashRegisterInfo device, IOperationService operationService, IViewManager viewManager)
        {         
        }

        /// <summary>
        /// The two overloads differ only by the IOperationService parameter, and neither does any
        /// work.
        /// </summary>
        public void AfterDoFfd11CorrectionOnPaymentOrderAction(Ffd11CorrectionTask correctionTask, PostResult result,
            ICashRegisterInfo device, IViewManager viewManager)
        {
        }

        public void AfterDoFfd11CorrectionOnPaymentOrderAction(Ffd11CorrectionTask correctionTask, PostResult result,
            ICashRegisterInfo device, IOperationService operationService, IViewManager viewManager)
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

        public void AfterZReport(ICashRegisterInfo device, PostResult result, IUser authUser,
            IViewManager viewManager)
        {
        }

        /// <summary>
        /// The key is EfstaFrCashRegister.LastOrderIdKey with the order id appended: for a prefix P
        /// and OrderId 7 the key is P7. A second cheque for the same order id writes under the same
        /// key again.
        /// </summary>
        public BeforeDoChequeActionResult BeforeDoChequeAction(ChequeTask chequeTask, ICashRegisterInfo device,
            CashRegisterChequeExtensions chequeExtensions, IViewManager viewManager)
        {
            // PastOrderId is stored as its ToString text, so any reader of this key has to parse
            // it back.
            PluginContext.Operations.AddOrUpdateCustomData($"{EfstaFrCashRegister.LastOrderIdKey}{chequeTask.OrderId}", chequeExtensions.PastOrderId.ToString());
            // Null means this processor supplies no BeforeDoChequeActionResult of its own.
            return null;
        }

        public BeforeDoChequeActionResult BeforeDoFfd11CorrectionOnPaymentOrderAction(Ffd11CorrectionTask correctionTask,
            ICashRegisterInfo device, IViewManager viewManager)
        {
            return null;
        }

        public void BeforeOpenSession(ICashRegisterInfo device, IUser authUser, IViewManager viewManager)
        {           
        }

        public void BeforePayIn(ICashRegisterInfo device, decimal sumToPayIn, bool isCloseSession, IUser cashier, IViewManager viewManager)
        {            
        }

        /// <summary>
        /// sumToPayOut is passed by ref but never assigned here, so the requested pay-out amount
        /// goes on as given.
        /// </summary>
        public void BeforePayOut(ICashRegisterInfo device, decimal availableSum, ref decimal sumToPayOut,
            bool isCloseSession, IUser cashier, IViewManager viewManager)
        {            
        }

        public void BeforeXReport(ICashRegisterInfo device, IUser authUser, IViewManager viewManager)
        {
        }

        public void BeforeZReport(ICashRegisterInfo device, decimal cashRest, IUser authUser,
            IViewManager viewManager)
        {
        }
    }
}
