/*
 * Models one article line of a receipt, which goes into SimpleReceipt's PosA list. The
 * parameterless constructor leaves everything unset for deserialization or object initializers.
 * The protected constructor, for derived classes, fills the line from a product and turns the
 * numbers into strings with the money and quantity formatters. The tax group is found among the
 * default tax items by exact rate.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Brarovo.Front.Api.Data.Assortment;
using Brarovo.Front.Api.EfstaFr.Extension;
using Brarovo.Front.Api.EfstaFr.Interfaces;
using Brarovo.Front.Api.EfstaFr.Resources;

namespace Brarovo.Front.Api.EfstaFr.Service.Project.EfstaFrProtocol
{
    public class PositionLine
    {
        [JsonProperty("_")]
        public PositionType Type { get; set; }

        /// <summary>
        /// Position number  needed if number of positions on sequence number of a ticket is greater than the number of lines printed on a ticket
        /// </summary>
        [JsonProperty("PN", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string PositionNumber { get; set; }

        [JsonProperty("Dsc", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Description { get; set; }

        [JsonProperty("Amt", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Amount { get; set; }

        [JsonProperty("Qty", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Quantity { get; set; }

        [JsonProperty("Pri", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Price { get; set; }

        [JsonProperty("Prc", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Percent { get; set; }

        /// <summary>
        /// Объект TaxGroup детерменирует процент налога
        /// </summary>
        [JsonProperty("TaxG", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string TaxGroup { get; set; }

        public PositionLine()
        {
        }

        /// <summary>
        /// A null quantity or price stays null and is left out of the JSON. lineIndex defaults to
        /// 0, which is still written as "0" because the resulting string is not null.
        /// </summary>
        protected PositionLine(IProduct product, decimal cost, decimal? quantity, decimal? price, decimal? taxPercent, int lineIndex = 0)
        {
            Type = PositionType.Pos;
            PositionNumber = lineIndex.ToString();
            Description = product.Name;
            Amount = cost.ToMoneyString();
            Quantity = quantity?.ToQuantityString();
            Price = price?.ToMoneyString();
            TaxGroup = GetTaxGroup(taxPercent);
        }



        /// <summary>
        /// Maps a rate to its tax id, and a null rate means the zero-percent item. Example: 20m
        /// returns the TaxId of the item whose TaxPercent is 20, and 20.00m matches the same item
        /// because decimals compare by value. A rate with no match, such as 7.5m when no item has
        /// it, throws InvalidOperationException with the UnknownTaxRateFormat message. Single and
        /// SingleOrDefault also throw when two items share a rate, and Single throws when no
        /// zero-rate item exists.
        /// </summary>
        private static string GetTaxGroup(decimal? taxPercent)
        {
            if (!taxPercent.HasValue) return SettingsHelpers.DefaultTaxItems.Single(t => t.TaxPercent == decimal.Zero).TaxId;

            var tax = SettingsHelpers.DefaultTaxItems.SingleOrDefault(t => t.TaxPercent == taxPercent.Value);
            if (tax != null) return tax.TaxId;

            throw new InvalidOperationException(String.Format(EfstaFrResources.UnknownTaxRateFormat, taxPercent.Value));
        }
    }
}
