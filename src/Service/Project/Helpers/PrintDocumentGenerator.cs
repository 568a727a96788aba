/*
 * Builds printer markup for French NF525 fiscal documents: a final receipt and a provisional bill,
 * each an XML tree under a "doc" root. Each public method wraps a lazily yielded sequence of
 * elements, and the XElement constructor enumerates that sequence at once, so every data read,
 * parse and exception happens inside the public call. Both documents share the restaurant header,
 * the sale-position grid built by GetSalePositions and the footer from GetFooterItems. Receipts
 * add totals and taxes from the fiscal completion, payments from the transaction, and the
 * signature. Bills add only the order's own total.
 */
namespace Brarovo.Front.Api.EfstaFr.Service.Project.Helpers
{
    using Brarovo.Front.Api.Data.Orders;
    using Brarovo.Front.Api.Data.Print;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Xml.Linq;
    using Brarovo.Front.Api.EfstaFr.Service.CashRegisterFactories;
    using Interfaces;
    using Brarovo.Front.Api.EfstaFr.Extension;
    using Brarovo.Front.Api.EfstaFr.Resources;
    using Brarovo.Front.Api.EfstaFr.Service.Project.EfstaFrProtocol;

    /// <summary>
    /// Keeps no state between calls apart from the two injected services, and only the footer reads
    /// them; restaurant data comes from the static RestaurantHelpers on every call.
    /// </summary>
    internal class PrintDocumentGenerator : IPrintDocumentGenerator
    {
        #region Fields

        /// <summary>
        /// Fiscal settings helper.
        /// </summary>
        private readonly ISettingsHelpers _settingsHelpers;

        /// <summary>
        /// Supplies Config.LastAppVersion for the footer's Version line. The value is read each
        /// time a footer is built, not cached here.
        /// </summary>
        private readonly IConfigService _configService;

        #endregion

        #region Constructors

        /// <summary>
        /// Stores the dependencies without null checks, so a null argument only fails when
        /// GetFooterItems dereferences it during document generation.
        /// </summary>
        public PrintDocumentGenerator(IConfigService configService, ISettingsHelpers settingsHelpers)
        {
            _settingsHelpers = settingsHelpers;
            _configService = configService;
        }

        #endregion

        #region Receipt printing

        /// <summary>
        /// new XElement enumerates GenerateReceiptDocElements immediately, so a
        /// NotSupportedException from an unknown position type or a FormatException from the footer
        /// date propagates from this call and no Document is returned.
        /// </summary>
        public Document GenerateReceiptDocument(Transaction tra, RootTransactionCompletion trac, IOrder order)
        {
            return new Document { Markup = new XElement("doc", GenerateReceiptDocElements(tra, trac, order)) };
        }

        /// <summary>
        /// Creates separate XML elements for receipt printing.
        /// </summary>
        /// <returns>Receipt XML elements.</returns>
        private IEnumerable<XElement> GenerateReceiptDocElements(Transaction tra, RootTransactionCompletion trac, IOrder order)
        {
            // Header lines are shared with the bill. A null Address becomes an empty string, and a
            // null country is passed as null content, which LINQ to XML ignores, so an empty
            // centered element is printed.
            yield return new XElement("center", RestaurantHelpers.GetCompanyName());
            yield return new XElement("center", RestaurantHelpers.CurrentRestaurant.Name);
            yield return new XElement("center", RestaurantHelpers.CurrentRestaurant.LegalAddress);
            yield return new XElement("center", RestaurantHelpers.CurrentRestaurant.Address ?? "");
            yield return new XElement("center", RestaurantHelpers.CurrentRestaurant.LegalAddressDetailed?.Country);
            yield return new XElement("np");

            // The mere presence of a ReprintCnt fiscal tag selects the duplicate title, whatever
            // its value, so a tag holding "0" still prints as a duplicate. The footer parses the
            // same tag separately for the copy count.
            string documentType = trac.TraC.FiscalData.FiscalTag.Any(x => x.Name.Equals("ReprintCnt")) ? "DUPLACATE / DUPLACATE" : "TICKET DE VENTE";
            yield return new XElement("center", new XElement("f1", documentType));
            yield return new XElement("center", new XElement("f1", "(NF525)"));
            yield return new XElement("np");

            // Only the order's first table is printed. An order with no tables yields an empty
            // right side instead of a null attribute value.
            yield return new XElement(
                "pair",
                new XAttribute("left", $"{EfstaFrResources.Table}:"),
                new XAttribute("right", order.Tables.FirstOrDefault()?.Number.ToString() ?? ""));

            yield return new XElement(
                "pair",
                new XAttribute("left", $"{order.GetFriendlyName()}:"),
                new XAttribute("right", order.Number));

            // The fallback is needed because XAttribute rejects a null value with
            // ArgumentNullException.
            yield return new XElement(
                "pair",
                new XAttribute("left", "Opérateur:"),
                new XAttribute("right", tra.SimpleReceipt.OperatorName ?? string.Empty));

            yield return new XElement("line");

            // The header row has five cells to match the five columns. With skipTaxes false,
            // GetSalePositions also fills five cells per position, putting the tax group in the
            // narrow fifth column, so every row lines up.
            yield return new XElement(
                "table",
                new XElement(
                    "columns",
                    new XElement("column"), //Position description
                    new XElement("column", new XAttribute("align", "right"), new XAttribute("autowidth", "")), //Position quantity
                    new XElement("column", new XAttribute("align", "right"), new XAttribute("autowidth", "")), //Position price
                    new XElement("column", new XAttribute("align", "right"), new XAttribute("autowidth", "")), //Position amount
                    new XElement("column", new XAttribute("width", 1))), //Preventing Zebra printer from adding an extra space after column with autowidth.
                new XElement(
                    "cells",
                    new XElement("ct", "Prestation"),
                    new XElement("ct", "Qté"),
                    new XElement("ct", "Prix"),
                    new XElement("ct", "Total"),
                    new XElement("ct"),
                    new XElement("linecell"),
                    GetSalePositions(tra, false)));

            yield return new XElement("line");
            // The totals come from the completion's SimpleReceipt returned with the fiscal data,
            // while the discount line in GetTotals sums the request transaction's own Mod
            // positions.
            yield return GetReceiptTotalsTable(tra, trac);
            yield return new XElement("line");
            yield return GetReceiptPaymentsTable(tra);

            yield return new XElement("line");
            yield return GetTaxesTable(trac);

            yield return new XElement("line");

            // The footer is identical to the bill's. Only the receipt appends the fiscal signature
            // after it.
            foreach (var element in GetFooterItems(tra, trac))
            {
                yield return element;
            }

            // The signature appears only on receipts; GenerateBillDocElements has no such line.
            yield return new XElement("left", new XElement("f0", $"Signature: {trac.TraC.FiscalData.Signature}"));
            yield return new XElement("np");
        }

        /// <summary>
        /// Emits a fixed number of cells per position so the grid stays aligned: five when
        /// skipTaxes is false (receipt) and four when it is true (bill). Lin rows reach the same
        /// count through colspans, 3 + 2 = 5 or 3 + 1 = 4. Because this is an iterator, the
        /// NotSupportedException for an unknown type is raised only when the caller's XElement
        /// enumerates it, and the partly built markup is discarded.
        /// </summary>
        private IEnumerable<XElement> GetSalePositions(Transaction tra, bool skipTaxes)
        {
            foreach (var sale in tra.SimpleReceipt.Positions)
            {
                switch (sale.Type)
                {
                    case PositionType.Pos:
                        yield return new XElement("ct", sale.Description);
                        // A quantity of 2 prints as "2 X".
                        yield return new XElement("ct", sale.Quantity + " X");
                        yield return new XElement("ct", sale.Price);
                        yield return new XElement("ct", sale.Amount);
                        if (!skipTaxes)
                        {
                            yield return new XElement("ct", sale.TaxGroup);
                        }
                        break;
                    case PositionType.Mod:
                        // Modifier rows are indented by one space and leave the quantity blank.
                        // The price column holds the percentage instead, so a Percent of "10"
                        // prints "10%".
                        yield return new XElement("ct", " " + sale.Description);
                        yield return new XElement("ct");
                        yield return new XElement("ct", sale.Percent + "%");
                        yield return new XElement("ct", sale.Amount);
                        if (!skipTaxes)
                        {
                            yield return new XElement("ct");
                        }
                        break;
                    // The description spans the description, quantity and price columns. The
                    // amount spans the amount column, plus the tax column when taxes are shown.
                    case PositionType.Lin:
                        yield return new XElement(
                            "c",
                            sale.Description,
                            new XAttribute("colspan", 3));
                        yield return new XElement(
                            "c",
                            sale.Amount,
                            new XAttribute("colspan", skipTaxes ? 1 : 2));
                        break;

                    default:
                        throw new NotSupportedException("Unsupported PositionLine: " + sale.GetType().Name + ".");
                }
            }
        }

        /// <summary>
        /// Two right-aligned columns. GetTotals supplies caption and value cells in pairs, one pair
        /// per row.
        /// </summary>
        private XElement GetReceiptTotalsTable(Transaction tra, RootTransactionCompletion trac)
        {
            return new XElement(
                "table",
                new XElement(
                    "columns",
                    new XElement("column", new XAttribute("align", "right")),
                    new XElement("column", new XAttribute("align", "right"), new XAttribute("autowidth", ""))),
                new XElement("cells", GetTotals(tra, trac))
            );
        }

        /// <summary>
        /// Yields three caption/value pairs: grand total, total without tax, and discount or
        /// increase. The untaxed total parses each ExcludingTaxAmount money string and sums them,
        /// so "10.00" and "5.50" give 15.50, which is then formatted back with ToMoneyString.
        /// </summary>
        private IEnumerable<XElement> GetTotals(Transaction tra, RootTransactionCompletion trac)
        {
            yield return new XElement("ct", $"TOTAL ({RestaurantHelpers.GetCurrencySymbol()})");
            yield return new XElement("ct", trac.TraC.SimpleReceipt.Total ?? "");
            yield return new XElement("ct", string.Format(EfstaFrResources.TotalWithoutTax, RestaurantHelpers.GetCurrencySymbol()));
            yield return new XElement("ct", trac.TraC.SimpleReceipt.TaxArray.Sum(t => t.ExcludingTaxAmount.FromMoneyStringToDecimal()).ToMoneyString());

            //Получаем скидку (в позициях)
            decimal discountSum = tra.SimpleReceipt.Positions.Where(p => p.Type == PositionType.Mod).Sum(p => p.Amount.FromMoneyStringToDecimal());
            //в зависимости от того, скидка это или уступка - выводим соответствующий тег
            string discountCaption = discountSum <= 0 ? EfstaFrResources.TotalDiscount : EfstaFrResources.TotalIncrease;
            //Добавляем знак, если транзакция пробита как "возврат", и скидка не равна 0
            string sign = (tra.SimpleReceipt.VoidTransaction && discountSum != 0) ? "-" : string.Empty;

            // A zero sum takes the discount caption, because the test is <= 0. For example, Mod
            // amounts "-1.00" and "-0.50" sum to -1.50, which selects TotalDiscount.
            yield return new XElement("ct", string.Format(discountCaption, RestaurantHelpers.GetCurrencySymbol()));
            // Math.Abs drops the sign of the sum, so the printed sign depends only on the void
            // flag. A -1.50 discount prints "1.50" on a sale and "-1.50" on a voided transaction.
            yield return new XElement("ct", sign + Math.Abs(discountSum).ToMoneyString());
        }

        /// <summary>
        /// Payment description on the left, amount on the right. GetPayments yields two cells per
        /// payment, one row each.
        /// </summary>
        private XElement GetReceiptPaymentsTable(Transaction tra)
        {
            return new XElement(
                "table",
                new XElement(
                    "columns",
                    new XElement("column", new XAttribute("align", "left")),
                    new XElement("column", new XAttribute("align", "right"), new XAttribute("autowidth", ""))),
                new XElement("cells", GetPayments(tra))
            );
        }

        private IEnumerable<XElement> GetPayments(Transaction tra)
        {
            // On a void transaction, "-" is prepended to each payment amount string as it stands,
            // so "12.00" prints as "-12.00". No parsing or number formatting is applied.
            string sign = tra.SimpleReceipt.VoidTransaction ? "-" : string.Empty;

            foreach (var pay in tra.SimpleReceipt.Payments)
            {
                yield return new XElement("ct", pay.Description);
                yield return new XElement("ct", sign + pay.Amount);
            }
        }

        /// <summary>
        /// Six columns. The narrow first column holds the tax group and the last is left empty. The
        /// header row and each GetTaxes row both supply six cells.
        /// </summary>
        private XElement GetTaxesTable(RootTransactionCompletion trac)
        {
            return new XElement(
                "table",
                new XElement(
                    "columns",
                    new XElement("column", new XAttribute("width", 1)), //Preventing Zebra printer from adding an extra space after column with autowidth.
                    new XElement("column", new XAttribute("align", "right"), new XAttribute("autowidth", "")),
                    new XElement("column", new XAttribute("align", "right"), new XAttribute("autowidth", "")),
                    new XElement("column", new XAttribute("align", "right"), new XAttribute("autowidth", "")),
                    new XElement("column", new XAttribute("align", "right"), new XAttribute("autowidth", "")),
                    new XElement("column")),
                new XElement(
                    "cells",
                    new XElement("ct"),
                    new XElement("ct", "Taux"),
                    new XElement("ct", "HT"),
                    new XElement("ct", "TVA"),
                    new XElement("ct", "Total"),
                    new XElement("ct"),
                    new XElement("linecell"),
                    GetTaxes(trac)
                )
            );
        }

        /// <summary>
        /// Yields six cells per entry in the completion's tax array, in array order. The amounts
        /// are printed as the fiscal completion returned them, and only the percentage gets a "%"
        /// suffix.
        /// </summary>
        private IEnumerable<XElement> GetTaxes(RootTransactionCompletion trac)
        {
            foreach (var tax in trac.TraC.SimpleReceipt.TaxArray)
            {
                yield return new XElement("ct", tax.TaxGroup);
                yield return new XElement("ct", tax.Percent + "%");
                yield return new XElement("ct", tax.ExcludingTaxAmount);
                yield return new XElement("ct", tax.TaxAmount);
                yield return new XElement("ct", tax.IncludingTaxAmount);
                yield return new XElement("ct");
            }
        }

        #endregion

        #region Bill printing

        /// <summary>
        /// As with receipts, the element sequence is enumerated inside this call, so exceptions
        /// from position or footer generation surface here.
        /// </summary>
        public Document GenerateBillDocument(Transaction tra, RootTransactionCompletion trac, IOrder order)
        {
            return new Document { Markup = new XElement("doc", GenerateBillDocElements(tra, trac, order)) };
        }

        /// <summary>
        /// Creates separate XML elements for bill printing.
        /// </summary>
        /// <returns>Bill XML elements.</returns>
        private IEnumerable<XElement> GenerateBillDocElements(Transaction tra, RootTransactionCompletion trac, IOrder order)
        {
            yield return new XElement("center", RestaurantHelpers.GetCompanyName());
            yield return new XElement("center", RestaurantHelpers.CurrentRestaurant.Name);
            yield return new XElement("center", RestaurantHelpers.CurrentRestaurant.LegalAddress);
            yield return new XElement("center", RestaurantHelpers.CurrentRestaurant.Address ?? "");
            yield return new XElement("center", RestaurantHelpers.CurrentRestaurant.LegalAddressDetailed?.Country);
            yield return new XElement("np");

            // Bill titles are fixed. Unlike receipts, there is no ReprintCnt check, so a bill
            // never gets the duplicate title.
            yield return new XElement("center", new XElement("f1", "Document provisoire"));
            yield return new XElement("center", new XElement("f1", "NOTE"));
            yield return new XElement("center", new XElement("f1", "(NF525)"));
            yield return new XElement("np");

            yield return new XElement(
                "pair",
                new XAttribute("left", $"{EfstaFrResources.Table}:"),
                new XAttribute("right", order.Tables.FirstOrDefault()?.Number.ToString() ?? ""));

            yield return new XElement(
                "pair",
                new XAttribute("left", $"{order.GetFriendlyName()}:"),
                new XAttribute("right", order.Number));

            yield return new XElement(
                "pair",
                new XAttribute("left", "Opérateur:"),
                new XAttribute("right", tra.SimpleReceipt.OperatorName ?? string.Empty));

            yield return new XElement("line");
            yield return new XElement("center", "Non valable pour encalssement");
            yield return new XElement("line");

            // Four columns with no trailing tax column. This is why GetSalePositions is called
            // with skipTaxes true, which yields four cells per row.
            yield return new XElement(
                "table",
                new XElement(
                    "columns",
                    new XElement("column"), //Position description
                    new XElement("column", new XAttribute("align", "right"), new XAttribute("autowidth", "")), //Position quantity
                    new XElement("column", new XAttribute("align", "right"), new XAttribute("autowidth", "")), //Position price
                    new XElement("column", new XAttribute("align", "right"), new XAttribute("autowidth", ""))), //Position amount
                new XElement(
                    "cells",
                    new XElement("ct", "Prestation"),
                    new XElement("ct", "Qté"),
                    new XElement("ct", "Prix"),
                    new XElement("ct", "Total"),
                    new XElement("linecell"),
                    GetSalePositions(tra, true)));

            yield return new XElement("line");
            // The bill total is taken from the order's ResultSum rather than the fiscal
            // completion, and no tax breakdown or payments follow.
            yield return GetBillTotalsTable(order);
            yield return new XElement("line");

            foreach (var element in GetFooterItems(tra, trac))
            {
                yield return element;
            }

            yield return new XElement("np");
        }

        private XElement GetBillTotalsTable(IOrder order)
        {
            return new XElement(
                "table",
                new XElement(
                    "columns",
                    new XElement("column", new XAttribute("align", "right")),
                    new XElement("column", new XAttribute("align", "right"), new XAttribute("autowidth", ""))),
                new XElement(
                    "cells",
                    new XElement("ct", $"TOTAL ({RestaurantHelpers.GetCurrencySymbol()})"),
                    new XElement("ct", $"{order.ResultSum}"))
            );
        }

        #endregion

        #region Common

        /// <summary>
        /// Gets footer items that are the same for bills and receipts: date and time, fiscal tags, version, SIRET, NAF and VAT ids, line and copy counts.
        /// </summary>
        /// <param name="tra">Transaction.</param>
        /// <param name="trac">Transaction completion.</param>
        /// <returns>Footer items.</returns>
        private IEnumerable<XElement> GetFooterItems(Transaction tra, RootTransactionCompletion trac)
        {
            // tra.SimpleReceipt.DateTime must match the sortable "s" pattern (yyyy-MM-ddTHH:mm:ss)
            // exactly. Any other text throws FormatException and null throws
            // ArgumentNullException, which aborts the whole document. ToCustomString then formats
            // the parsed value for printing.
            yield return new XElement(
                "pair",
                new XAttribute("left", "Date/heure:"),
                new XAttribute("right", DateTime.ParseExact(tra.SimpleReceipt.DateTime, "s", CultureInfo.InvariantCulture).ToCustomString()));

            // Every fiscal tag in the completion is printed as a label/value line, in its stored
            // order. This includes ReprintCnt, which is also used below for the copy count.
            foreach (var fiscalTag in trac.TraC.FiscalData.FiscalTag)
            {
                yield return new XElement(
                    "pair",
                    new XAttribute("left", fiscalTag.Label),
                    new XAttribute("right", fiscalTag.Value));
            }
            // Version, SIRET, NAF and TVA lines read the injected config and settings services and
            // the current restaurant at print time.
            yield return new XElement(
                "pair",
                new XAttribute("left", "Version:"),
                new XAttribute("right", _configService.Config.LastAppVersion));
            yield return new XElement(
                "pair",
                new XAttribute("left", "Numéro SIRET:"),
                new XAttribute("right", _settingsHelpers.SIRET.Value));
            yield return new XElement(
                "pair",
                new XAttribute("left", "Code NAF:"),
                new XAttribute("right", RestaurantHelpers.CurrentRestaurant.AccountingReasonCode));
            yield return new XElement(
                "pair",
                new XAttribute("left", "TVA Intra:"),
                new XAttribute("right", RestaurantHelpers.CurrentRestaurant.TaxId));

            // The line count comes from the transaction's PositionsCount field, not from counting
            // the Positions collection.
            yield return new XElement(
                "pair",
                new XAttribute("left", EfstaFrResources.PositionLinesCount),
                new XAttribute("right", tra.SimpleReceipt.PositionsCount));
            int.TryParse(
                trac.TraC.FiscalData.FiscalTag.SingleOrDefault(tag => tag.Name == "ReprintCnt")?.Value,
                NumberStyles.Integer,
                CultureInfo.InvariantCulture,
                out var reprintCount);
            // Printed copy number is reprint count plus one: no ReprintCnt tag, or a value that
            // does not parse, leaves reprintCount at 0 and prints 1; ReprintCnt "2" prints 3.
            // SingleOrDefault throws if the completion carries more than one ReprintCnt tag.
            yield return new XElement(
                    "pair",
                    new XAttribute("left", EfstaFrResources.CopiesCount),
                    new XAttribute("right", reprintCount + 1));
        }

        #endregion
    }
}
