/*
 * Hooks order notifications to fiscal registration and audit logging. Billing an opened order
 * registers a bill transaction with the fiscal service, stores the request and its completion as
 * JSON in the order's external data under BillKey, and prints the bill. Billing an already billed
 * order reads that record back to register and print a duplicate, using a reason entered by the
 * user. Bill cancellation, deletion, storno, split and item removal only record audit events.
 * Failures on the billing path reach the caller as OperationCanceledException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Runtime.CompilerServices;
using Brarovo.Front.Api.Data.Common;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Print;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.EfstaFr.Extension;
using Brarovo.Front.Api.EfstaFr.Interfaces;
using Brarovo.Front.Api.EfstaFr.Models;
using Brarovo.Front.Api.EfstaFr.Resources;
using Brarovo.Front.Api.EfstaFr.Service.CashRegister;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.EfstaFr.Service.Project.Helpers
{
    internal class OrderHelpers : IOrderHelpers
    {
        /// <summary>
        /// Queues audit events; every handler except the original-bill path reports through it.
        /// </summary>
        private readonly ICachedAPIRequestService _cachedAPIRequestService;
        private readonly ITransactionFactory _transactionFactory;
        private readonly IEfstaAPIService _efstaAPIService;
        private readonly IPrintDocument _print;
        private readonly IPrintDocumentGenerator _printDocumentGenerator;

        /// <summary>
        /// External data key linking an order to its registered bill: written on the first bill and
        /// read when a duplicate is requested.
        /// </summary>
        private const string BillKey = "EfstaFrBill";

        public OrderHelpers(
            IPrintDocumentGenerator printDocumentGenerator,
            IPrintDocument print,
            ITransactionFactory transactionFactory,
            IEfstaAPIService efstaAPIService,
            ICachedAPIRequestService cachedAPIRequestService) {
            _cachedAPIRequestService = cachedAPIRequestService;
            _transactionFactory = transactionFactory;
            _efstaAPIService = efstaAPIService;
            _print = print;
            _printDocumentGenerator = printDocumentGenerator;
        }

        /// <summary>
        /// CallerMemberName fills the name only when no argument is passed; every caller passes its
        /// own text, so "BeforeDeleteOrder. Order #12 (id)." logs "OrderHelpers.BeforeDeleteOrder.
        /// Order #12 (id).".
        /// </summary>
        private void LogMethodInfo([CallerMemberName] string methodName = null!) {
            Log.Info($"OrderHelpers.{methodName}");
        }

        #region Subscription

        /// <summary>
        /// Subscribes on order changes.
        /// </summary>
        public IDisposable SubscribeOnOrderChanges() {
            // The seven subscriptions are bundled so that disposing the returned object
            // unsubscribes every handler at once; the caller owns it and must keep it alive while
            // the handlers should run.
            return new CompositeDisposable
            {
                PluginContext.Notifications.BeforeOrderBill.Subscribe(BeforeOrderBill),
                PluginContext.Notifications.OrderBillCancelled.Subscribe(OrderBillCancelled),
                PluginContext.Notifications.BeforeDeleteOrder.Subscribe(BeforeDeleteOrder),
                PluginContext.Notifications.OrderStorned.Subscribe(OrderStorned),
                PluginContext.Notifications.OrderSplittedByCashRegisters.Subscribe(OrderSplittedByCashRegisters),
                PluginContext.Notifications.BeforeDeletePrintedItems.Subscribe(BeforeDeletePrintedItem),
                PluginContext.Notifications.BeforeDeleteNonPrintedItems.Subscribe(BeforeDeleteNonPrintedItem)
            };
        }

        #endregion

        #region Before bill order

        /// <summary>
        /// Only orders that need a guest bill are handled; the order status then chooses between
        /// registering a new bill and a duplicate of the stored one.
        /// </summary>
        private void BeforeOrderBill(ValueTuple<IOrder, IUser, IOperationService, IViewManager> x) {
            if (!NeedPrintGuestBill(x)) return;

            switch (x.Item1.Status) {
                case OrderStatus.OPENED:
                    BeforeOrderBillOriginal(x);
                    break;
                case OrderStatus.BILLED_UNCLOSED:
                    BeforeOrderBillDuplicate(x);
                    break;
                // Any other status is logged and turned into a cancellation whose message names
                // the order number.
                default: {
                    Log.Error(
                        $"Wrong order #{x.Item1.Number} ({x.Item1.Id}) status {x.Item1.Status}. " +
                        $"{nameof(PluginContext.Notifications.BeforeOrderBill)} notification supported only " +
                        $"for orders in status {OrderStatus.OPENED} or {OrderStatus.BILLED_UNCLOSED}.");
                    throw new OperationCanceledException(
                        EfstaFrResources.UnexpectedErrorOccurred + Environment.NewLine +
                        string.Format(EfstaFrResources.DuplicateBillCanceled, x.Item1.Number));
                }
            }
        }

        /// <summary>
        /// Fast-food orders and calls without a view manager are skipped, so the duplicate path is
        /// entered only when a view manager is present.
        /// </summary>
        private bool NeedPrintGuestBill(ValueTuple<IOrder, IUser, IOperationService, IViewManager> x) {
            return !x.Item1.IsFastFoodOrder && x.Item4 != null;
        }

        private void BeforeOrderBillOriginal(ValueTuple<IOrder, IUser, IOperationService, IViewManager> x) {
            LogMethodInfo($"{nameof(BeforeOrderBillOriginal)}. Order #{x.Item1.Number} ({x.Item1.Id}).");

            EfstaFrProtocol.Transaction trans;
            EfstaFrProtocol.RootTransactionCompletion transC;

            // Building, registering and checking the bill share one catch, so any failure,
            // including an error result reported by the service, reaches the caller as a
            // cancellation with the original message; nothing is stored or printed then.
            try {
                trans = _transactionFactory.CreateOrderBill(x.Item1, x.Item2);
                transC = _efstaAPIService.Register(trans);
                _efstaAPIService.CheckError(transC.TraC.Result);
            } catch (Exception e) {
                throw new OperationCanceledException(e.Message);
            }

            // The request and the completion are both kept because CreateOrderBillDuplicate later
            // receives this TransactionInfo.
            _ = ExtensionJson.TrySerializeToJson(new TransactionInfo(trans, transC), out string newBillKeyValue,
                out string _);
            try {
                x.Item3.AddOrderExternalData(BillKey, new ExternalDataItem(newBillKeyValue, false),
                    x.Item3.GetOrderById(x.Item1.Id), EfstaFrCashRegister.GetCredentials(x.Item3));
            }
            catch (EntityModifiedException ex) {
                if (PluginContext.Operations.GetHostTerminalSettings().IsMainTerminal) {
                    throw new OperationCanceledException(ex.Message);
                }

                Log.Warn($"Order #{x.Item1.Number} ({x.Item1.Id}) modified. Reloading and trying again.{Environment.NewLine}{ex.Message}");
                x.Item3.AddOrderExternalData(BillKey, new ExternalDataItem(newBillKeyValue, false),
                    x.Item3.GetOrderById(x.Item1.Id), EfstaFrCashRegister.GetCredentials(x.Item3));
            }

            // Printing is skipped without error when no bill printer is found for the order's
            // first section.
            IPrinterQueueRef prnRef = PluginContext.Operations.TryGetBillPrinter(x.Item1.GetFirstSectionOrDefault(), true);

            if (prnRef != null) {
                _print.Print(prnRef, _printDocumentGenerator.GenerateBillDocument(trans, transC, x.Item1), x.Item2);
            }
        }

        /// <summary>
        /// With no stored record this only warns and returns, so nothing is registered or printed.
        /// </summary>
        private void BeforeOrderBillDuplicate(ValueTuple<IOrder, IUser, IOperationService, IViewManager> x) {
            PluginLog.StartMethod(PluginContext.Log, $"Order #{x.Item1.Number} ({x.Item1.Id}).");

            string oldBillKeyValue = PluginContext.Operations.TryGetOrderExternalDataByKey(x.Item1, BillKey);

            if (string.IsNullOrWhiteSpace(oldBillKeyValue)) {
                Log.Warn($"There is no stored transaction to duplicate bill of order #{x.Item1.Number} ({x.Item1.Id}).");
                return;
            }

            string reason = null!;

            if (x.Item4 != null) {
                // Loops until a non-blank reason is typed. A blank entry shows a yes/no popup; yes
                // re-opens the keyboard and no cancels with a message naming the order.
                while (true) {
                    reason = x.Item4.ShowKeyboard(
                        string.Format(EfstaFrResources.InputDuplicateBillReasonTitleFormat, x.Item1.Number),
                        string.Empty, false);
                    if (!string.IsNullOrWhiteSpace(reason)) {
                        break;
                    }

                    if (!x.Item4.ShowYesNoPopup(EfstaFrResources.WarningTitle,
                        EfstaFrResources.InputDuplicateBillReasonCancellationConfirmation)) {
                        Log.Warn($"Duplicate bill canceled for order #{x.Item1.Number} ({x.Item1.Id}).");
                        throw new OperationCanceledException(
                            string.Format(EfstaFrResources.DuplicateBillCanceled,
                                x.Item1.Number));
                    }
                }
            } else {
                Log.Warn(
                    $"Duplicate bill reason is not specified for order #{x.Item1.Number} ({x.Item1.Id}).");
            }

            // The record written by BeforeOrderBillOriginal is deserialized so the duplicate can
            // reference the original transaction.
            _ = ExtensionJson.TryParseJson<TransactionInfo>(oldBillKeyValue, out TransactionInfo transInfo, out var _);

            EfstaFrProtocol.Transaction guestBill;
            EfstaFrProtocol.RootTransactionCompletion transC;

            try {
                // A fresh bill is built from the current order but never registered; only the
                // duplicate is registered, and the print combines this bill with the duplicate's
                // completion.
                guestBill = _transactionFactory.CreateOrderBill(x.Item1, x.Item2);
                var duplicateBill =
                    _transactionFactory.CreateOrderBillDuplicate(x.Item1, x.Item2, transInfo, reason);
                transC = _efstaAPIService.Register(duplicateBill);
                _efstaAPIService.CheckError(transC.TraC.Result);
            } catch (Exception e) {
                throw new OperationCanceledException(e.Message);
            }

            // Single requires exactly one ReprintCnt fiscal tag and throws otherwise. It sits
            // outside the try, so that exception is not converted into a cancellation. Its value
            // is recorded as the audit counter.
            var counter = transC.TraC.FiscalData.FiscalTag.Single(tag => tag.Name == "ReprintCnt").Value;

            _cachedAPIRequestService.RegisterAudit(EfstaFrProtocol.AuditEvent.BillChequeDuplicate, x.Item2,
                counter, x.Item1.Number);

            IPrinterQueueRef prnRef = PluginContext.Operations.TryGetBillPrinter(x.Item1.GetFirstSectionOrDefault(), true);

            if (prnRef != null) {
                _print.Print(prnRef, _printDocumentGenerator.GenerateBillDocument(guestBill, transC, x.Item1), x.Item2);
            }
        }

        /// <summary>
        /// Records a bill-cancel audit event with the user, order number and formatted open time.
        /// </summary>
        private void OrderBillCancelled(ValueTuple<IOrder, IUser> x) {
            LogMethodInfo($"{nameof(OrderBillCancelled)}. Order #{x.Item1.Number} ({x.Item1.Id}).");

            _cachedAPIRequestService.RegisterAudit(EfstaFrProtocol.AuditEvent.BillChequeCanceled, x.Item2, x.Item1.Number,
                x.Item1.OpenTime.ToCustomString());
        }
        #endregion

        #region Delete order

        /// <summary>
        /// Deletion, storno and split each record the same OrderDeleted audit event with order
        /// number and open time; only the tuple position of the user differs.
        /// </summary>
        private void BeforeDeleteOrder(ValueTuple<IOrder, IUser, IViewManager> x) {
            LogMethodInfo($"{nameof(BeforeDeleteOrder)}. Order #{x.Item1.Number} ({x.Item1.Id}).");

            _cachedAPIRequestService.RegisterAudit(EfstaFrProtocol.AuditEvent.OrderDeleted, x.Item2, x.Item1.Number, x.Item1.OpenTime.ToCustomString());
        }

        #endregion

        #region Order storned

        private void OrderStorned(ValueTuple<IOrder, Guid, IUser> x) {
            LogMethodInfo($"{nameof(OrderStorned)}. Order #{x.Item1.Number} ({x.Item1.Id}).");

            _cachedAPIRequestService.RegisterAudit(EfstaFrProtocol.AuditEvent.OrderDeleted, x.Item3, x.Item1.Number,
                x.Item1.OpenTime.ToCustomString());
        }

        #endregion

        #region Order splitted

        /// <summary>
        /// The Guid array is ignored; the split is audited as a deletion of this order.
        /// </summary>
        private void OrderSplittedByCashRegisters(ValueTuple<IOrder, Guid[], IUser> x) {
            LogMethodInfo($"{nameof(OrderSplittedByCashRegisters)}. Order #{x.Item1.Number} ({x.Item1.Id}).");

            _cachedAPIRequestService.RegisterAudit(EfstaFrProtocol.AuditEvent.OrderDeleted, x.Item3, x.Item1.Number,
                x.Item1.OpenTime.ToCustomString());
        }

        #endregion

        #region Delete printed/non printed item

        /// <summary>
        /// One audit event per deleted root item, with product number, name and order number;
        /// modifier items in the third element are not audited.
        /// </summary>
        private void BeforeDeleteNonPrintedItem(ValueTuple<IOrder, IReadOnlyCollection<IOrderRootItem>, IReadOnlyCollection<IOrderModifierItem>, IUser, IViewManager> x) {
            LogMethodInfo($"{nameof(BeforeDeleteNonPrintedItem)}. Order #{x.Item1.Number} ({x.Item1.Id}).");

            foreach (IOrderRootItem item in x.Item2) {
                var product = item.GetProduct();
                _cachedAPIRequestService.RegisterAudit(EfstaFrProtocol.AuditEvent.OrderItemDeleted, x.Item4, product.Number,
                    product.Name,
                    x.Item1.Number);
            }
        }

        /// <summary>
        /// Same audit as for non-printed items; the deletion method and view manager are ignored,
        /// and the user comes from the fifth element.
        /// </summary>
        private void BeforeDeletePrintedItem(ValueTuple<IOrder, IReadOnlyCollection<IOrderRootItem>, IReadOnlyCollection<IOrderModifierItem>, IDeletionMethod, IUser, IViewManager> x) {
            LogMethodInfo($"{nameof(BeforeDeletePrintedItem)}. Order #{x.Item1.Number} ({x.Item1.Id}).");

            foreach (IOrderRootItem item in x.Item2) {
                var product = item.GetProduct();
                _cachedAPIRequestService.RegisterAudit(EfstaFrProtocol.AuditEvent.OrderItemDeleted, x.Item5, product.Number,
                    product.Name,
                    x.Item1.Number);
            }
        }

        #endregion
    }
}
