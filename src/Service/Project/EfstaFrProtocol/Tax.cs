using Newtonsoft.Json;

namespace Brarovo.Front.Api.EfstaFr.Service.Project.EfstaFrProtocol
{
    /// <summary>
    /// VAT summary line; the "_" key defaults to "Tax".
    /// </summary>
    public sealed class Tax
    {
        [JsonProperty("_")]
        public string TypeName { get; set; } = nameof(Tax);

        /// <summary>
        /// Tax Group: Symbolic value used to identify VAT & duty rate packages
        /// </summary>
        [JsonProperty("TaxG", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string TaxGroup { get; set; }

        /// <summary>
        /// All amounts are preformatted strings; null values are omitted from the JSON.
        /// </summary>
        [JsonProperty("Prc", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Percent { get; set; }

        /// <summary>
        /// Amount excl. Vat & Duties
        /// </summary>
        [JsonProperty("Net", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string ExcludingTaxAmount { get; set; }

        [JsonProperty("TAmt", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string TaxAmount { get; set; }

        /// <summary>
        /// Amount incl. Vat & Duties
        /// </summary>
        [JsonProperty("Amt", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string IncludingTaxAmount { get; set; }
    }
}
