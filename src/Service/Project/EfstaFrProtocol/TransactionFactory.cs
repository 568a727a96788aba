/*
 * Turns orders, shift events, audits and restaurant settings into protocol objects: Transaction,
 * Audit and Configuration. Sales and bills share GetPositionLines, which expands each non-deleted
 * order item into numbered position lines and appends one order-wide discount line. Sale receipts
 * then get their payments, with any change deducted from a single payment. Voids are rebuilt from
 * the live order or, when it is not found, from the stored original transaction, then stamped with
 * the original's reference fields. Shift, bill and duplicate records are non-fiscal receipts
 * marked by fixed strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.EfstaFr.Extension;
using Brarovo.Front.Api.EfstaFr.Interfaces;
using Brarovo.Front.Api.EfstaFr.Models;
using Brarovo.Front.Api.EfstaFr.Resources;
using Brarovo.Front.Api.EfstaFr.Service.Project.Helpers;
using Brarovo.Front.Api.EfstaFr.Service.Project.ItemFactory;

namespace Brarovo.Front.Api.EfstaFr.Service.Project.EfstaFrProtocol
{
    internal class TransactionFactory : ITransactionFactory
    {
        /// <summary>
        /// Position number given to the discount line. Numbering in GetPositionLines runs before
        /// that line is added, so it keeps this value instead of a sequential number.
        /// </summary>
        private const string ADD_TO_ALL_POSITIONS = "*";
        private readonly IConfigService _configService;

        public TransactionFactory(IStorage storage, IConfigService configService)
        {
            _configService = configService;
        }

        /// <summary>
        /// The description is built with string.Format, so descriptionParams must cover every
        /// placeholder in the event's Description or a FormatException is thrown. A null user
        /// leaves both operator fields null.
        /// </summary>
        public Audit CreateAudit(AuditEvent auditEvent, IUser user, params object[] descriptionParams)
        {
            return new Audit
            {
                Code = auditEvent.Code,
                Title = auditEvent.Title,
                Dsc = string.Format(auditEvent.Description, descriptionParams),
                DateTime = auditEvent.DateTime,
                OperatorId = user?.Code,
                OperatorName = user?.Name,
            };
        }

        /// <summary>
        /// Reads the current restaurant on every call. A missing detailed legal address leaves
        /// country, postcode and city null instead of throwing.
        /// </summary>
        public Configuration CreateConfiguration()
        {
            return new Configuration
            {
                Company = new Company
                {
                    Name = RestaurantHelpers.GetCompanyName(),
                    Country = RestaurantHelpers.CurrentRestaurant.LegalAddressDetailed?.Country,
                    TaxId = RestaurantHelpers.CurrentRestaurant.TaxId,
                    CodeNaf = RestaurantHelpers.CurrentRestaurant.AccountingReasonCode,
                },
                Store = new Location
                {
                    TransactionLocation = RestaurantHelpers.TransactionLocation,
                    Address = RestaurantHelpers.CurrentRestaurant.LegalAddress,
                    Postcode = RestaurantHelpers.CurrentRestaurant.LegalAddressDetailed?.ZipCode,
                    City = RestaurantHelpers.CurrentRestaurant.LegalAddressDetailed?.City,
                    NumberSiret = RestaurantHelpers.CurrentRestaurant.RegistrationNumber,
                },
                Terminal = new Terminal
                {
                    TransactionTerminal = RestaurantHelpers.TransactionTerminal,
                    SoftwareAndVersion = "Talrodex v. " + _configService.Config.LastAppVersion,
                },
            };
        }

        /// <summary>
        /// Opening and closing a shift differ only in the receipt field they fill: NonFiscal text
        /// here, NonFiscalSigned "Z" when closing. Both are stamped with the current local time.
        /// </summary>
        public Transaction CreateCafeSessionOpenedTransaction(IUser cashier)
        {
            return new Transaction
            {
                SimpleReceipt = new SimpleReceipt
                {
                    NonFiscal = "Start of Shift",
                    DateTime = DateTime.Now.ToSortableString(),
                    OperatorId = cashier?.Code,
                    OperatorName = cashier?.Name,
                },
            };
        }

        public Transaction CreateCafeSessionClosedTransaction(IUser cashier)
        {
            return new Transaction
            {
                SimpleReceipt = new SimpleReceipt
                {
                    NonFiscalSigned = "Z",
                    DateTime = DateTime.Now.ToSortableString(),
                    OperatorId = cashier?.Code,
                    OperatorName = cashier?.Name,
                },
            };
        }

        /// <summary>
        /// Change is the amount paid above ResultSum and is taken off exactly one payment. For
        /// example, cash 30 and card 20 against a result of 45 give change 5. If only the cash item
        /// may display change, the receipt lists cash 25 and card 20.
        /// </summary>
        public Transaction CreateOrderTransaction(ChequeTask chequeTask, IOrder order, IUser cashier)
        {
            var positionLines = GetPositionLines(order);

            var paymentItems = new List<Brarovo.Front.Api.Data.Payments.IPaymentItem>();
            paymentItems.AddRange(order.Payments);
            var changeSum = paymentItems.Sum(p => p.Sum) - order.ResultSum;
            Brarovo.Front.Api.Data.Payments.IPaymentItem paymentWithChange = null;
            if (changeSum > 0)
            {
                // Single throws unless exactly one payment qualifies, so an overpaid order with no
                // eligible payment, or with several, fails the whole transaction.
                paymentWithChange = paymentItems.Single(p => !p.IsPrepay && p.Type.CanDisplayChange && !p.IsProcessedExternally && p.Sum >= changeSum);
                Log.Info($"Payment item ({paymentWithChange.Id}) sum after deducting change: {paymentWithChange.Sum} - {changeSum} = {paymentWithChange.Sum - changeSum}");
            }

            // PositionsCount counts only Pos lines, so the Mod-type discount line is left out. The
            // change-bearing payment is matched by reference, so only that one amount is reduced.
            return new Transaction
            {
                SimpleReceipt = new SimpleReceipt
                {
                    DateTime = chequeTask.OperationTime.ToSortableString(),
                    TransactionPoint = $"{order.GetFriendlyName()} {order.Number}",
                    OperatorId = cashier.Code,
                    OperatorName = cashier.Name,
                    Positions = new List<PositionLine>(positionLines),
                    PositionsCount = positionLines.Count(p => p.Type == PositionType.Pos),
                    Payments = paymentItems.Select(p => new Payment
                    {
                        Description = p.Type.Name,
                        Amount = p == paymentWithChange ? (p.Sum - changeSum).ToMoneyString() : p.Sum.ToMoneyString(),
                    }).ToList()
                }
            };
        }

        /// <summary>
        /// Alters and returns the stored original transaction object itself: its positions are
        /// replaced by the refunded sales, and TaxArray, PositionsCount and DateTime are reset. A
        /// sale whose name matches no original line, or whose Sum or Amount is null, throws.
        /// </summary>
        private static Transaction GetRefundTransactionFromOriginal(ChequeTask chequeTask, TransactionInfo transactionInfo)
        {
            var original = transactionInfo.TransactionData ?? throw new InvalidOperationException("Original transaction data is missing.");
            var lines = new List<PositionLine>();
            foreach (var sale in chequeTask.Sales)
            {
                // Sold lines are matched to original lines by exact description. Each sale gets its
                // own line with the original price and tax group and the refunded amount and quantity.
                var originalLine = original.SimpleReceipt.Positions.FirstOrDefault(x => x.Description.Equals(sale.Name))
                    ?? throw new InvalidOperationException($"Refunded sale '{sale.Name}' is not in the original transaction.");
                lines.Add(new PositionLine
                {
                    Description = originalLine.Description,
                    Amount = sale.Sum.Value.ToMoneyString(),
                    Quantity = sale.Amount.Value.ToQuantityString(),
                    Price = originalLine.Price,
                    TaxGroup = originalLine.TaxGroup,
                });
            }

            // Sales with the same description are merged. Two refunds of one dish with amounts 4.5
            // and 4.5 and quantities 1 and 1 become one line with amount 9 and quantity 2, keeping
            // the first line's price and tax group.
            var linesByDescription = lines.GroupBy(line => line.Description);

            original.SimpleReceipt.Positions = new List<PositionLine>(linesByDescription.Select(group => new PositionLine()
            {
                Description = group.Key,
                Amount = group.Sum(line => line.Amount.FromMoneyStringToDecimal()).ToMoneyString(),
                Quantity = group.Sum(line => line.Quantity.FromQuantityStringToDecimal()).ToQuantityString(),
                Price = group.First().Price,
                TaxGroup = group.First().TaxGroup,
            }));
            // Clears the tax breakdown carried over from the original receipt, since the positions
            // now describe only the refunded sales.
            original.SimpleReceipt.TaxArray = null;
            // Counts refunded sale lines before grouping, so merged lines still count once per
            // sale.
            original.SimpleReceipt.PositionsCount = lines.Count;
            original.SimpleReceipt.DateTime = DateTime.Now.ToSortableString();

            return original;
        }

        /// <summary>
        /// An order that can still be found is rebuilt as a fresh sale; otherwise the refund comes
        /// from the stored original, with payments taken from the cheque task. In both cases
        /// transactionInfo must be non-null, because its reference fields are copied onto the void.
        /// </summary>
        public Transaction CreateOrderTransactionVoid(ChequeTask chequeTask, IUser cashier, TransactionInfo transactionInfo, string reason)
        {
            var order = PluginContext.Operations.TryGetOrderById(chequeTask.OrderId);
            Transaction transaction;
            if (order != null)
            {
                transaction = CreateOrderTransaction(chequeTask, order, cashier);
            }
            else
            {
                transaction = GetRefundTransactionFromOriginal(chequeTask, transactionInfo);
                transaction.SimpleReceipt.Payments = GetPayments(chequeTask);
            }

            transaction.SimpleReceipt.VoidTransaction = true;
            transaction.SimpleReceipt.RefDateTime = transactionInfo.DateTime;
            transaction.SimpleReceipt.RefTransactionLocation = transactionInfo.TransactionLocation;
            transaction.SimpleReceipt.RefTransactionTerminal = transactionInfo.TransactionTerminal;
            transaction.SimpleReceipt.RefTransactionNumber = transactionInfo.TransactionNumber;
            transaction.SimpleReceipt.RefFiscalNumber = transactionInfo.FiscalNumber;
            transaction.SimpleReceipt.Reason = reason;
            return transaction;
        }

        /// <summary>
        /// Cash payments come first, then card payments, each converted by GetPaymentsList.
        /// </summary>
        public static List<Payment> GetPayments(ChequeTask chequeTask)
        {
            var payments = new List<Payment>();
            payments.AddRange(chequeTask.CashPayments.GetPaymentsList());
            payments.AddRange(chequeTask.CardPayments.GetPaymentsList());
            return payments;
        }

        /// <summary>
        /// Deleted items are skipped, and any other item kind throws NotSupportedException. Lines
        /// are numbered from 1 across all items in output order: a product yielding two lines
        /// followed by a service gives 1, 2 and 3. The discount line is appended afterwards with
        /// the "*" number.
        /// </summary>
        private IEnumerable<PositionLine> GetPositionLines(IOrder order)
        {
            var positions = new List<PositionLine>();

            foreach (var orderRootItem in order.Items
                         .Where(item => !item.Deleted))
            {
                IEnumerable<PositionLine> lines;
                switch (orderRootItem)
                {
                    case IOrderProductItem productItem:
                        lines = OrderProductItem.FromOrderRootItem(productItem);
                        break;
                    case IOrderCompoundItem compoundItem:
                        lines = CompoundPositionLine.FromOrderRootItem(compoundItem);
                        break;
                    case IOrderServiceItem serviceItem:
                        lines = ServicePositionLine.FromOrderRootItem(serviceItem);
                        break;
                    default:
                        throw new NotSupportedException(orderRootItem.GetType().Name + " not supported.");
                }

                positions.AddRange(lines);
            }

            var lineIndex = 0;
            foreach (var line in positions)
                line.PositionNumber = (++lineIndex).ToString();

            // All applied discounts are summed into a single line, measured against the order's
            // FullSum.
            if (order.AppliedDiscounts.Count > 0)
                positions.Add(CreateDiscountLine(ADD_TO_ALL_POSITIONS, order.AppliedDiscounts.Sum(x => x.DiscountSum), order.FullSum));

            return positions;
        }

        /// <summary>
        /// Amount and Percent are the negated discount: 5 off a full sum of 50 gives amount -5 and
        /// percent -10. A negative sum gives positive values and the Increase description, and a
        /// sum of exactly zero is also labelled Increase. A zero orderEntryCost makes the decimal
        /// division throw DivideByZeroException.
        /// </summary>
        private PositionLine CreateDiscountLine(string positionNumber, decimal discountSum, decimal orderEntryCost)
        {
            return new PositionLine
            {
                Type = PositionType.Mod,
                PositionNumber = positionNumber,
                Description = discountSum > 0 ? EfstaFrResources.Discount : EfstaFrResources.Increase,
                Amount = (-discountSum).ToMoneyString(),
                Percent = (-discountSum / orderEntryCost * 100).ToMoneyString(),
            };
        }
        /// <summary>
        /// Uses the same positions as a sale but adds no payments. The bill is marked BILL and
        /// dated now rather than by a cheque task.
        /// </summary>
        public Transaction CreateOrderBill(IOrder order, IUser user)
        {
            var positionLines = GetPositionLines(order);

            return new Transaction
            {
                SimpleReceipt = new SimpleReceipt
                {
                    NonFiscalSigned = "BILL",
                    DateTime = DateTime.Now.ToSortableString(),
                    TransactionPoint = $"{order.GetFriendlyName()} {order.Number}",
                    OperatorId = user?.Code,
                    OperatorName = user?.Name,
                    Positions = positionLines.ToList(),
                    PositionsCount = positionLines.Count(p => p.Type == PositionType.Pos)
                }
            };
        }

        /// <summary>
        /// The duplicate carries no positions, only the original's reference fields and the reason,
        /// marked DUP.
        /// </summary>
        public Transaction CreateOrderBillDuplicate(IOrder order, IUser user, TransactionInfo transactionInfo, string reason)
        {
            return new Transaction
            {
                SimpleReceipt = new SimpleReceipt
                {
                    NonFiscalSigned = "DUP",
                    DateTime = DateTime.Now.ToSortableString(),
                    TransactionPoint = $"{order.GetFriendlyName()} {order.Number}",
                    OperatorId = user?.Code,
                    OperatorName = user?.Name,
                    RefDateTime = transactionInfo.DateTime,
                    RefTransactionLocation = transactionInfo.TransactionLocation,
                    RefTransactionTerminal = transactionInfo.TransactionTerminal,
                    RefTransactionNumber = transactionInfo.TransactionNumber,
                    RefFiscalNumber = transactionInfo.FiscalNumber,
                    Reason = reason,
                }
            };
        }
    }
}
