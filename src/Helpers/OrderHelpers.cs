/*
 * Links order events of the host front application to the plugin's fiscal registration service,
 * and formats money and quantities for fiscal documents. SubscribeOnOrderChanges attaches handlers
 * to seven notifications and returns one disposable that ends all of them. Bill events are routed
 * by order status. A first bill registers a transaction, stores it as JSON in the order's external
 * data under one fixed key, then prints. A repeat bill reads that stored data back and registers a
 * duplicate with a reason. Bill cancellation, order deletion, storno, split and item deletion only
 * record audit events.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using Brarovo.Front.Api.Data.Assortment;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Organization.Sections;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.Extensions;
using Brarovo.Front.Api.EfstaFr.CashRegister;
using Brarovo.Front.Api.EfstaFr.EfstaFrProtocol;
using Brarovo.Front.Api.EfstaFr.EfstServices;
using Brarovo.Front.Api.EfstaFr.Extension;
using Brarovo.Front.Api.EfstaFr.LocalStorage;
using Brarovo.Front.Api.EfstaFr.Resources;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Brarovo.Front.Api.EfstaFr.Helpers
{
    /// <summary>
    /// Holds no mutable state; the handlers share only the BillKey constant and the static plugin
    /// context.
    /// </summary>
    static class OrderHelpers
    {
        /// <summary>
        /// External-data key that ties the first-bill registration to later duplicates;
        /// BeforeOrderBillOriginal writes it and BeforeOrderBillDuplicate reads it.
        /// </summary>
        private const string BillKey = "EfstaFrBill";

        /// <summary>
        /// With no argument the compiler supplies the caller's member name; the callers here pass
        /// their own text, so the log line is "OrderHelpers." followed by that text.
        /// </summary>
        private static void LogMethodInfo([CallerMemberName]string methodName = null)
        {
            Log.Info("OrderHelpers." + methodName);
        }

        internal static IRestaurantSection GetFirstSectionOrDefault(this IOrder order)
        {
            if (order == null)
            {
                throw new ArgumentNullException(nameof(order));
            }
            // Sections come from the group given by RestaurantHelpers.CurrentGroup, so a table of
            // another group yields null, and callers then pass a null section on.
            var sections = PluginContext.Operations.GetTerminalsGroupRestaurantSections(RestaurantHelpers.CurrentGroup);
            // Only the first table of the order is used; an order with no tables has no section.
            // SingleOrDefault throws if more than one section of the group contains that table,
            // and returns null if none does.
            return sections.SingleOrDefault(s => s.Tables.Contains(order.Tables.FirstOrDefault()));
        }

        /// <summary>
        /// A null order is not an IDeliveryOrder, so it gets the plain Order name instead of an
        /// exception.
        /// </summary>
        public static string GetFriendlyName(this IOrder order)
        {
            return order is IDeliveryOrder
                ? EfstaFrResources.Delivery
                : EfstaFrResources.Order;
        }

        /// <summary>
        /// Возвращает блюдо из переданной позиции. Здесь и далее <paramref name="item"/> представляет собой
        /// Позицию заказа – блюдо, модификатор, комбо-набор, услуга.
        /// </summary>
        /// <param name="item">Позиция заказа.</param>
        private static IProduct GetProduct(this IOrderRootItem item)
        {
            // Compound items are checked first and resolve to their primary component's product,
            // so any other components do not affect the result.
            if (item is IOrderCompoundItem compoundItem)
            {
                return compoundItem.PrimaryComponent.Product;
            }

            if (item is IOrderProductItem product)
            {
                return product.Product;
            }

            if (item is IOrderServiceItem service)
            {
                return service.Service;
            }

            // Any other item type, such as a modifier, throws; the deletion handlers pass only
            // root items.
            throw new ArgumentOutOfRangeException(nameof(item), item.GetType().FullName, "Order item type is not supported.");
        }

        /// <summary>
        /// Денежную сумму при печати чека в фискальном документе код представления содержит в "целых" числах, т.е. чтобы не возникало сомнений в подсчете его огругления требуется всегда указывать 2 цифры после запятой. 
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string ToMoneyString(this decimal value)
        {
            // Always two decimals with a dot separator, whatever the terminal culture: 12.5m
            // becomes "12.50" and 3.14159m becomes "3.14".
            return value.ToString("0.00", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Parses with the invariant culture, so "1,234.50" gives 1234.50; NumberStyles.Number
        /// accepts surrounding spaces and a sign, and malformed text throws instead of returning a
        /// default.
        /// </summary>
        public static decimal FromMoneyStringToDecimal(this string value)
        {
            return decimal.Parse(value, NumberStyles.Number, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Величина с дробной и целой частью: количество позиций, количество и вес единиц товарно-материальных ценностей (т. е. количество без размерности), выручка, сумма скидки, сумма надбавки. 
        /// Количество цифр дробной части не может превышать 3. 
        /// Для количества позиций дробная часть отсутствует.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string ToQuantityString(this decimal value)
        {
            // Always three decimals with a dot separator: 2m becomes "2.000" and 0.1234m becomes
            // "0.123".
            return value.ToString("0.000", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The caller owns the returned disposable and keeps it alive as long as the handlers
        /// should run; disposing it removes every subscription at once.
        /// </summary>
        public static IDisposable SubscribeOnOrderChanges()
        {
            var disposable = new CompositeDisposable();

            disposable.Add(PluginContext.Notifications.BeforeOrderBill.Subscribe(BeforeOrderBill));
            disposable.Add(PluginContext.Notifications.OrderBillCancelled.Subscribe(OrderBillCancelled));
            disposable.Add(PluginContext.Notifications.BeforeDeleteOrder.Subscribe(BeforeDeleteOrder));
            disposable.Add(PluginContext.Notifications.OrderStorned.Subscribe(OrderStorned));
            disposable.Add(PluginContext.Notifications.OrderSplittedByCashRegisters.Subscribe(OrderSplittedByCashRegisters));
            disposable.Add(PluginContext.Notifications.BeforeDeletePrintedItems.Subscribe(BeforeDeletePrintedItem));
            disposable.Add(PluginContext.Notifications.BeforeDeleteNonPrintedItems.Subscribe(BeforeDeleteNonPrintedItem));

            return disposable;
        }

        /// <summary>
        /// Orders rejected by NeedPrintGuestBill pass through without registration, storage or
        /// printing.
        /// </summary>
        private static void BeforeOrderBill((IOrder order, IUser user, IOperationService operationService, Api.UI.IViewManager viewManager) x)
        {
            if (!NeedPrintGuestBill(x))
            {
                return;
            }

            // Status New means no guest bill has been issued yet, so an original is registered;
            // status Bill means one already exists, so a duplicate is made.
            switch (x.order.Status)
            {
                case OrderStatus.New:
                    BeforeOrderBillOriginal(x);
                    break;

                case OrderStatus.Bill:
                    BeforeOrderBillDuplicate(x);
                    break;

                // Any other status is logged and ends the handler with an
                // OperationCanceledException that carries the generic error text and the
                // duplicate-cancel text.
                default:
                    Log.Error($"Wrong order #{x.order.Number} ({x.order.Id}) status {x.order.Status}. " +
                              $"{nameof(PluginContext.Notifications.BeforeOrderBill)} notification supported only for orders in status {OrderStatus.New} or {OrderStatus.Bill}.");

                    throw new OperationCanceledException(
                        EfstaFrResources.UnexpectedErrorOccurred + Environment.NewLine +
                        string.Format(EfstaFrResources.DuplicateBillCanceled, x.order.Number));
            }
        }

        /// <summary>
        /// Проверяет нужно ли печатать гостевой счет, игнорируя при этом заказы БС,
        /// а также заказы, закрытые без печати.
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        private static bool NeedPrintGuestBill((IOrder order, IUser user, IOperationService operationService, Api.UI.IViewManager viewManager) x)
        {
            // Fast-food orders are skipped, as are calls without a view manager.
            // BeforeOrderBillDuplicate depends on the view manager to prompt for a reason.
            return !x.order.IsFastFoodOrder && x.viewManager != null;
        }

        /// <summary>
        /// Registers first, stores the result second and prints last; a duplicate can be produced
        /// later only if the stored JSON was written.
        /// </summary>
        private static void BeforeOrderBillOriginal((IOrder order, IUser user, IOperationService operationService, Api.UI.IViewManager viewManager) x)
        {
            LogMethodInfo($"{nameof(BeforeOrderBillOriginal)}. Order #{x.order.Number} ({x.order.Id}).");

            Transaction transaction;
            RootTransactionCompletion completion;
            try
            {
                // Creation, registration and the error check share one try, so a failure in any of
                // them becomes an OperationCanceledException holding only the original message.
                transaction = Factory.CreateOrderBill(x.order, x.user);

                completion = EfstaFrService.Register(transaction);
                EfstaFrService.CheckError(completion.TraC.Result);
            }
            catch (Exception ex)
            {
                throw new OperationCanceledException(ex.Message);
            }

            // Both the sent transaction and the service's completion are kept, since the duplicate
            // path needs them to reference the original.
            string transactionInfoAsJson = JsonHelper.SerializeToJson(new TransactionInfo(transaction, completion), true);
            try
            {
                // The order is reloaded by id before writing, rather than using the notification's
                // order object, and the host's credentials come from EfstaFrCashRegister.
                x.operationService.AddOrderExternalData(BillKey, new Api.Data.Common.ExternalDataItem(transactionInfoAsJson, false), x.operationService.GetOrderById(x.order.Id), EfstaFrCashRegister.GetCredentials(x.operationService));
            }
            catch (Api.Exceptions.EntityModifiedException ex)
            {
                // On the main terminal a concurrent modification ends the handler with an
                // OperationCanceledException; other terminals retry once.
                if (PluginContext.Operations.GetHostTerminalSettings().IsMainTerminal)
                {
                    throw new OperationCanceledException(ex.Message);
                }

                Log.Warn($"Order #{x.order.Number} ({x.order.Id}) modified. " +
                         $"Reloading and trying again.{Environment.NewLine}{ex.Message}");

                // The retry reloads the order again; if it also fails, that exception leaves the
                // handler unwrapped.
                x.operationService.AddOrderExternalData(BillKey, new Api.Data.Common.ExternalDataItem(transactionInfoAsJson, false), x.operationService.GetOrderById(x.order.Id), EfstaFrCashRegister.GetCredentials(x.operationService));
            }

            // With no bill printer found, registration and storage still stand and nothing is
            // printed.
            var printer = PluginContext.Operations.TryGetBillPrinter(x.order.GetFirstSectionOrDefault(), true);
            if (printer != null)
            {
                string docBody = PrintDocumentGenerator.GenerateBillDocument(transaction, completion, x.order);
                EfstaFrCashRegister.PrintDocument(printer, docBody, x.user);
            }
        }

        private static void BeforeOrderBillDuplicate((IOrder order, IUser user, IOperationService operationService, Api.UI.IViewManager viewManager) x)
        {
            PluginLog.StartMethod(PluginContext.Log, $"Order #{x.order.Number} ({x.order.Id}).", null);

            // Without stored data from an original bill, the method returns quietly: no duplicate
            // is registered and no exception is raised.
            string transactionInfoAsJson = PluginContext.Operations.TryGetOrderExternalDataByKey(x.order, BillKey);

            if (string.IsNullOrWhiteSpace(transactionInfoAsJson))
            {
                Log.Warn($"There is no stored transaction to duplicate bill of order #{x.order.Number} ({x.order.Id}).");
                return;
            }

            string reason = null;
            if (x.viewManager != null)
            {
                // A non-blank reason ends the prompt. On a blank one the yes/no popup decides:
                // true shows the keyboard again, false leaves the loop with a blank reason.
                do
                {
                    reason = x.viewManager.ShowKeyboard(
                        string.Format(EfstaFrResources.InputDuplicateBillReasonTitleFormat, x.order.Number),
                        string.Empty);
                    if (!string.IsNullOrWhiteSpace(reason))
                    {
                        break;
                    }
                }
                while (x.viewManager.ShowYesNoPopup(
                    EfstaFrResources.WarningTitle, EfstaFrResources.InputDuplicateBillReasonCancellationConfirmation));

                // A blank reason here means the user gave up, so the duplicate is cancelled before
                // anything is registered.
                if (string.IsNullOrWhiteSpace(reason))
                {
                    Log.Warn($"Duplicate bill canceled for order #{x.order.Number} ({x.order.Id}).");
                    throw new OperationCanceledException(string.Format(EfstaFrResources.DuplicateBillCanceled, x.order.Number));
                }
            }
            else
            {
                Log.Warn($"Duplicate bill reason is not specified for order #{x.order.Number} ({x.order.Id}).");
            }

            // The stored data is deserialized outside the try, so a malformed JSON value surfaces
            // as its own exception rather than an OperationCanceledException.
            var transactionInfo = JsonHelper.DeserializeFromJson<TransactionInfo>(transactionInfoAsJson, true);

            Transaction transaction;
            RootTransactionCompletion completion;
            try
            {
                transaction = Factory.CreateOrderBill(x.order, x.user);

                // The registered request is the duplicate built from the stored original and the
                // reason. The freshly created bill transaction is used only to render the printed
                // document.
                completion = EfstaFrService.Register(Factory.CreateOrderBillDuplicate(x.order, x.user, transactionInfo, reason));
                EfstaFrService.CheckError(completion.TraC.Result);
            }
            catch (Exception ex)
            {
                throw new OperationCanceledException(ex.Message);
            }

            // Single throws unless the response has exactly one ReprintCnt tag; this runs outside
            // the try, so the exception is not wrapped.
            string dupCount = completion.TraC.FiscalData.FiscalTag.Single(tag => tag.Name == "ReprintCnt").Value;
            EfstaFrService.RegisterAudit(AuditEvent.BillChequeDuplicate, x.user, dupCount, x.order.Number);

            var printer = PluginContext.Operations.TryGetBillPrinter(x.order.GetFirstSectionOrDefault(), true);
            if (printer != null)
            {
                string docBody = PrintDocumentGenerator.GenerateBillDocument(transaction, completion, x.order);
                EfstaFrCashRegister.PrintDocument(printer, docBody, x.user);
            }
        }

        private static void OrderBillCancelled((IOrder order, IUser user) x)
        {
            LogMethodInfo($"{nameof(OrderBillCancelled)}. Order #{x.order.Number} ({x.order.Id}).");

            // The audit entry identifies the order by number and by open time, formatted by
            // ToCustomString.
            EfstaFrService.RegisterAudit(AuditEvent.BillChequeCanceled, x.user, x.order.Number, x.order.OpenTime.ToCustomString());
        }

        private static void BeforeDeleteOrder((IOrder order, IUser user, Api.UI.IViewManager viewManager) x)
        {
            LogMethodInfo($"{nameof(BeforeDeleteOrder)}. Order #{x.order.Number} ({x.order.Id}).");
            // Deletion, storno and split all log the same OrderDeleted audit event with the same
            // arguments.
            EfstaFrService.RegisterAudit(AuditEvent.OrderDeleted, x.user, x.order.Number, x.order.OpenTime.ToCustomString());
        }

        private static void OrderStorned((IOrder order, Guid cancellationCauseId, IUser user) x)
        {
            LogMethodInfo($"{nameof(OrderStorned)}. Order #{x.order.Number} ({x.order.Id}).");
            EfstaFrService.RegisterAudit(AuditEvent.OrderDeleted, x.user, x.order.Number, x.order.OpenTime.ToCustomString());
        }

        private static void OrderSplittedByCashRegisters((IOrder order, Guid[] newOrdersIds, IUser user) x)
        {
            LogMethodInfo($"{nameof(OrderSplittedByCashRegisters)}. Order #{x.order.Number} ({x.order.Id}).");
            EfstaFrService.RegisterAudit(AuditEvent.OrderDeleted, x.user, x.order.Number, x.order.OpenTime.ToCustomString());
        }

        private static void BeforeDeleteNonPrintedItem((IOrder order, IReadOnlyCollection<IOrderRootItem> orderItems, IReadOnlyCollection<IOrderModifierItem> itemModifiers, IUser user, Api.UI.IViewManager viewManager) x)
        {
            LogMethodInfo($"{nameof(BeforeDeleteNonPrintedItem)}. Order #{x.order.Number} ({x.order.Id}).");
            // One audit entry per root item; an item GetProduct cannot resolve throws and stops
            // the loop, so entries logged for earlier items remain.
            foreach (IOrderRootItem orderItem in x.orderItems)
            {
                var product = orderItem.GetProduct();
                EfstaFrService.RegisterAudit(AuditEvent.OrderItemDeleted, x.user, product.Number, product.Name, x.order.Number);
            }
        }

        /// <summary>
        /// Same auditing as for unprinted items; the deletion method does not change what is
        /// recorded.
        /// </summary>
        private static void BeforeDeletePrintedItem((IOrder order, IReadOnlyCollection<IOrderRootItem> orderItems, IReadOnlyCollection<IOrderModifierItem> itemModifiers, IDeletionMethod deletionMethod, IUser user, Api.UI.IViewManager viewManager) x)
        {
            LogMethodInfo($"{nameof(BeforeDeletePrintedItem)}. Order #{x.order.Number} ({x.order.Id}).");
            foreach (IOrderRootItem orderItem in x.orderItems)
            {
                var product = orderItem.GetProduct();
                EfstaFrService.RegisterAudit(AuditEvent.OrderItemDeleted, x.user, product.Number, product.Name, x.order.Number);
            }
        }
    }
}
