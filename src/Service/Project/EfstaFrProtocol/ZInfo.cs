/*
 * Shapes the fiscal signature and closure data found in completion replies. FiscalData holds a
 * payload, its signature and a list of named, labelled tags. ZInfo gives the closure period,
 * index, total, last closure time and last sequence number, with per-tax entries in ZTaxA.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Brarovo.Front.Api.EfstaFr.Service.Project.EfstaFrProtocol
{
    public sealed class FiscalData
    {
        [JsonProperty]
        public string Payload { get; set; }

        [JsonProperty]
        public string Signature { get; set; }

        [JsonProperty("Tag")]
        public List<FiscalTag> FiscalTag { get; set; }
    }

    public sealed class FiscalTag
    {
        [JsonProperty]
        public string Name { get; set; }

        [JsonProperty]
        public string Value { get; set; }

        [JsonProperty]
        public string Label { get; set; }
    }

    public sealed class ZInfo
    {
        [JsonProperty("Per")]
        public string ClosurePeriod { get; set; }

        [JsonProperty("ZI")]
        public string ZReportIndex { get; set; }
        
        [JsonProperty("T")]
        public string Total { get; set; }

        [JsonProperty("LastD")]
        public string LastClosureDateTime { get; set; }

        /// <summary>
        /// This is the only numeric field in ZInfo. The others are strings, so totals and amounts
        /// pass through as text without being parsed.
        /// </summary>
        [JsonProperty("LastSQ")]
        public int LastSequenceNumber { get; set; }

        [JsonProperty("ZTaxA")]
        public List<ZTax> ZTaxArray { get; set; }
    }

    public sealed class ZTax
    {
        [JsonProperty("Pri")]
        public string Price { get; set; }

        [JsonProperty("Amt")]
        public string Amount { get; set; }
    }
}
