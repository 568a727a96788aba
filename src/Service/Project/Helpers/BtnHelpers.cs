using System;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.EfstaFr.Extension;
using Brarovo.Front.Api.EfstaFr.Interfaces;
using Brarovo.Front.Api.EfstaFr.Models;
using Brarovo.Front.Api.EfstaFr.Resources;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.EfstaFr.Service.Project.Helpers
{
    /// <summary>
    /// The closed-order and past-order screen buttons: print a copy of the order's fiscal receipt
    /// from its stored transaction, with the reprint count the EFR service keeps.
    /// </summary>
    internal class BtnHelpers : IBtnHelpers
    {
        /// <summary>
        /// Path geometry of the button icon: a printer with a second sheet behind the first.
        /// </summary>
        public const string PrintReceiptCopyIcon =
            "M6,2H16V6H6ZM4,8H20A2,2 0 0 1 22,10V16H18V20H6V16H2V10A2,2 0 0 1 4,8ZM8,14V18H16V14ZM18,4H20V7H18Z";

        private readonly ICashierManager _cashierManager;
        private readonly IEfstaAPIService _efstaAPIService;
        private readonly IPrintDocumentGenerator _printDocumentGenerator;
        private readonly IPrintDocument _print;

        public BtnHelpers(ICashierManager cashierManager, IEfstaAPIService efstaAPIService,
            IPrintDocumentGenerator printDocumentGenerator, IPrintDocument print)
        {
            _cashierManager = cashierManager;
            _efstaAPIService = efstaAPIService;
            _printDocumentGenerator = printDocumentGenerator;
            _print = print;
        }

        public void BtnPrintReceipt(IViewManager vm, IOrder closedOrder, ICashRegisterInfo cashRegister)
        {
            PrintReceiptCopy(vm, closedOrder);
        }

        public void BtnPrintReceipt(IViewManager vm, PastOrder pastOrder)
        {
            PrintReceiptCopy(vm, PluginContext.Operations.TryGetOrderById(pastOrder.OrderId));
        }

        /// <summary>
        /// Nothing is printed when the order has no stored transaction, when no printer is set up,
        /// or when the EFR service refuses the reprint; the cashier is told which.
        /// </summary>
        private void PrintReceiptCopy(IViewManager vm, IOrder order)
        {
            var payment = order == null ? null : _cashierManager.TryGetPaymentTransaction(order.Id);
            if (payment == null || !payment.TransactionInfo.TryParseJson(out TransactionInfo transactionInfo, out _))
            {
                vm.ShowOkPopup(EfstaFrResources.PrintStatus, EfstaFrResources.NoDataAvailable);
                return;
            }

            var printer = PluginContext.Operations.TryGetBillPrinter(order.GetFirstSectionOrDefault(), true)
                          ?? PluginContext.Operations.TryGetReceiptChequePrinter(true);
            if (printer == null)
            {
                vm.ShowOkPopup(EfstaFrResources.PrintStatus, EfstaFrResources.ReceiptNotPrinted + " " + EfstaFrResources.CheckPrinterSettings);
                return;
            }

            EfstaFrProtocol.RootTransactionCompletion reprint;
            try
            {
                reprint = _efstaAPIService.Reprintcnt(transactionInfo);
                _efstaAPIService.CheckError(reprint.TraC.Result);
            }
            catch (Exception e)
            {
                Log.Error($"Couldn't reprint the receipt of order #{order.Number} ({order.Id}).", e);
                vm.ShowOkPopup(EfstaFrResources.PrintStatus, EfstaFrResources.ReceiptNotPrinted + " " + EfstaFrResources.TryAgain);
                return;
            }

            _print.Print(printer, _printDocumentGenerator.GenerateReceiptDocument(transactionInfo.TransactionData, reprint, order), null);
            vm.ShowOkPopup(EfstaFrResources.PrintStatus, EfstaFrResources.ReceiptPrintedSuccessfully);
        }
    }
}
