/*
 * Builds the request objects sent to the fiscal device: the station configuration from the current
 * restaurant's settings, shift open and close receipts, sale receipts, voids, bills and bill
 * duplicates. Sale and bill receipts both get their lines from GetPositionLines, which turns each
 * non-deleted order item into position lines, numbers them and appends one order-wide discount
 * line. A void first builds the same receipt as the sale, then adds the reference fields of the
 * earlier transaction. Sale and void receipts are stamped with the cheque task's operation time,
 * and every other receipt is stamped with DateTime.Now.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Payments;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.EfstaFr.Helpers;
using Brarovo.Front.Api.EfstaFr.LocalStorage;
using Brarovo.Front.Api.EfstaFr.ItemFactory;
using Brarovo.Front.Api.EfstaFr.Resources;

namespace Brarovo.Front.Api.EfstaFr.EfstaFrProtocol
{
    internal static class Factory
    {
		/// <summary>
		/// Used as the position number of an order-level discount line so that the line applies to
		/// every position rather than to one numbered line.
		/// </summary>
		private const string ADD_TO_ALL_POSITIONS = "*";

		#region --- DATA ---

		/// <summary>
		/// The event description is used as a format string, so descriptionParams must cover its
		/// placeholders or string.Format throws a FormatException; a null user leaves both operator
		/// fields null.
		/// </summary>
		public static Audit CreateAudit(AuditEvent auditEvent, IUser user, params object[] descriptionParams)
		{
			return new Audit
			{
				Code = auditEvent.Code,
				Title = auditEvent.Title,
				Dsc = string.Format(auditEvent.Description, descriptionParams),
				DateTime = auditEvent.DateTime,
				OperatorId = user?.Code,
				OperatorName = user?.Name
			};
		}

		/// <summary>
		/// Country, postcode and city come from the detailed legal address; when it is null they
		/// stay null and their tags are omitted from the JSON.
		/// </summary>
		public static Configuration CreateConfiguration()
		{
			var company = new Company
			{
				Name = RestaurantHelpers.GetCompanyName(),
				Country = RestaurantHelpers.CurrentRestaurant.LegalAddressDetailed?.Country,
				TaxId = RestaurantHelpers.CurrentRestaurant.TaxId,
				CodeNaf = RestaurantHelpers.CurrentRestaurant.AccountingReasonCode
			};
			var location = new Location
			{
				TransactionLocation = RestaurantHelpers.TransactionLocation,
				Address = RestaurantHelpers.CurrentRestaurant.LegalAddress,
				Postcode = RestaurantHelpers.CurrentRestaurant.LegalAddressDetailed?.ZipCode,
				City = RestaurantHelpers.CurrentRestaurant.LegalAddressDetailed?.City,
				NumberSiret = RestaurantHelpers.CurrentRestaurant.RegistrationNumber
			};
			var terminal = new Terminal
			{
				TransactionTerminal = RestaurantHelpers.TransactionTerminal,
				SoftwareAndVersion = "Talrodex v. " + EfstServices.ConfigService.Config.LastAppVersion
			};

			return new Configuration
			{
				Company = company,
				Store = location,
				Terminal = terminal
			};
		}

		#endregion

		#region --- EFSTA ---

		public static Transaction CreateCafeSessionOpenedTransaction(IUser cashier)
		{
			return new Transaction
			{
				SimpleReceipt = new SimpleReceipt
				{
					NonFiscal = "Start of Shift",
					DateTime = DateTime.Now.ToSortableString(),
					OperatorId = cashier?.Code,
					OperatorName = cashier?.Name,
				}
			};
		}

		/// <summary>
		/// The shift close goes out as a signed non-fiscal receipt marked "Z", while the shift open
		/// above uses the plain non-fiscal field.
		/// </summary>
		public static Transaction CreateCafeSessionClosedTransaction(IUser cashier)
		{
			return new Transaction
			{
				SimpleReceipt = new SimpleReceipt
				{
					NonFiscalSigned = "Z",
					DateTime = DateTime.Now.ToSortableString(),
					OperatorId = cashier?.Code,
					OperatorName = cashier?.Name,
				}
			};
		}

		public static Transaction CreateOrderTransaction(ChequeTask chequeTask, IOrder order, IUser cashier)
		{
			var positionLines = GetPositionLines(order);
			// Deleted and preprocessed payments are left out, both from the receipt and from the
			// change calculation.
			var payments = order.Payments.Where(p => p.Status != PaymentStatus.Deleted && p.Status != PaymentStatus.Preprocessed).ToList();
			// Change is what was paid beyond the order total, e.g. 50 paid in cash on a 42.30
			// order gives 7.70.
			var changeSum = payments.Sum(p => p.Sum) - order.ResultSum;
			IPaymentItem paymentWithChange = null;

			// Single throws if no payment, or more than one, qualifies: it must not be a
			// prepayment, must allow change, must not be processed externally and must cover the
			// change; when changeSum is zero or less, no payment is adjusted.
			if (changeSum > 0) // paymentWithChange выбирается по логике:
			{
				// 1. max(p.Sum) >= changeSum и
				// 2. p.Sum - changeSum >= 0
				paymentWithChange = payments.Single(p => !p.IsPrepay && p.Type.CanDisplayChange && !p.IsProcessedExternally && p.Sum >= changeSum);
				Log.Info($"Payment item ({paymentWithChange.Id}) sum after deducting change: {paymentWithChange.Sum} - {changeSum} = {paymentWithChange.Sum - changeSum}");
			}

			// PositionsCount counts only Pos lines, so the discount line added by GetPositionLines
			// is excluded.
			return new Transaction
			{
				SimpleReceipt = new SimpleReceipt
				{
						DateTime = chequeTask.OperationTime.ToSortableString(),
						TransactionPoint = $"{order.GetFriendlyName()} {order.Number}",
						OperatorId = cashier.Code,
						OperatorName = cashier.Name,
						Positions = positionLines.ToList(),
						PositionsCount = positionLines.Count(p => p.Type == PositionType.Pos),
						Payments = payments.Select(p =>
						{
							// The payment that gives change is reported net of it (50 becomes
							// 42.30), so the reported amounts add up to ResultSum.
							return new Payment
							{
								Description = p.Type.Name,
								Amount = p == paymentWithChange
									? (p.Sum - changeSum).ToMoneyString()
									: p.Sum.ToMoneyString()
							};
						}).ToList()
					}
			};
		}

		/// <summary>
		/// The void repeats the sale's lines and payments and then points at the original
		/// transaction through the Ref fields, with the reason attached.
		/// </summary>
		public static Transaction CreateOrderTransactionVoid(ChequeTask chequeTask, IOrder order, IUser cashier, TransactionInfo transactionInfo, string reason)
		{
			var transaction = CreateOrderTransaction(chequeTask, order, cashier);
			transaction.SimpleReceipt.VoidTransaction = true;
			transaction.SimpleReceipt.RefDateTime = transactionInfo.DateTime;
			transaction.SimpleReceipt.RefTransactionLocation = transactionInfo.TransactionLocation;
			transaction.SimpleReceipt.RefTransactionTerminal = transactionInfo.TransactionTerminal;
			transaction.SimpleReceipt.RefTransactionNumber = transactionInfo.TransactionNumber;
			transaction.SimpleReceipt.RefFiscalNumber = transactionInfo.FiscalNumber;
			transaction.SimpleReceipt.Reason = reason;
			return transaction;
		}

        private static IEnumerable<PositionLine> GetPositionLines(IOrder order)
        {
            var positionLines = new List<PositionLine>();
            foreach (var item in order.Items.Where(item => !item.Deleted))
            {
                IEnumerable<PositionLine> lines;
                // Each item kind has its own line factory; any other item type throws
                // NotSupportedException, so no receipt can be built for that order.
                switch (item)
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
                        throw new System.NotSupportedException($"{item.GetType().Name} not supported.");
                }
                positionLines.AddRange(lines);
            }


            // Numbering runs from 1 across every produced line, including extra lines from
            // compound items, and overwrites the numbers the factories set.
            var number = 0;
            foreach (var position in positionLines) // Нумерация строк заказа в чеке (тег PN)
                position.PositionNumber = (++number).ToString();

            // если к заказу применены скидка/наценка, добавить строку после позиций
            if (order.AppliedDiscounts.Count > 0)
            {
                // Added after numbering so it keeps the "*" number; all applied discounts are
                // summed into this single line, with the percentage taken against FullSum.
                positionLines.Add(
                    CreateDiscountLine(
                        ADD_TO_ALL_POSITIONS,
                        order.AppliedDiscounts.Sum(x => x.DiscountSum),
                        order.FullSum));
            }

            return positionLines;
        }

        /// <summary>
        /// A positive discount gets the Discount label and negative amounts: 5 off a 50 order gives
        /// Amt -5 and Prc -10. A negative sum is labelled as an increase. A zero orderEntryCost
        /// throws DivideByZeroException.
        /// </summary>
        private static PositionLine CreateDiscountLine(string positionNumber, decimal discountSum, decimal orderEntryCost) => new PositionLine
		{
			Type = PositionType.Mod,
			PositionNumber = positionNumber,
			Description = discountSum > 0 ? EfstaFrResources.Discount : EfstaFrResources.Increase,
			Amount = OrderHelpers.ToMoneyString(-discountSum),
			Percent = OrderHelpers.ToMoneyString(-discountSum / orderEntryCost * 100)
		};

		/// <summary>
		/// A bill carries the positions but no payments, and is sent as a signed non-fiscal "BILL".
		/// </summary>
		public static Transaction CreateOrderBill(IOrder order, IUser user)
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
					PositionsCount = positionLines.Count(p => p.Type == PositionType.Pos),
				}
			};
		}

		/// <summary>
		/// A duplicate sends no positions, only the references to the original transaction and the
		/// reason.
		/// </summary>
		public static Transaction CreateOrderBillDuplicate(IOrder order, IUser user, TransactionInfo transactionInfo, string reason)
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
					Reason = reason
				}
			};
		}

		#endregion
    }
}
