using Newtonsoft.Json;

namespace Brarovo.Front.Api.EfstaFr.Service.Project.EfstaFrProtocol
{
    /// <summary>
    /// Envelope placing the receipt under the "ESR" key.
    /// </summary>
    internal sealed class Transaction
    {
        /// <summary>
        /// Simplified Receipt Data block
        /// </summary>
        [JsonProperty("ESR")]
        public SimpleReceipt SimpleReceipt { get; set; }
    }

    /// <summary>
    /// Simplified receipt request; the Ref* fields identify the earlier transaction that this one
    /// refers to.
    /// </summary>
    internal sealed class SimpleReceipt : RequestBase
    {


        /// <summary>
        /// Local time when receipt is printed
        /// <para>Format YYYYMMDDTHHMMSS+-HHMM (YYYY year, MM month, DD day of month, HH hour, MM minutes, SS seconds, HHMM time zone difference to world time in hours and minutes).</para>
        /// </summary>
        [JsonProperty("D", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string DateTime { get; set; }

        /// <summary>
        /// Transaction Number
        /// </summary>
        [JsonProperty("TN", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string TransactionNumber { get; set; }

        /// <summary>
        /// With DefaultValueHandling.Ignore, false is never written, so "Void" only appears when it
        /// is true.
        /// </summary>
        [JsonProperty("Void", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool VoidTransaction { get; set; }

        /// <summary>
        /// Reference Datetime in Format YYYYMMDDTHHMMSS+-HHMM
        /// </summary>
        [JsonProperty("RD", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string RefDateTime { get; set; }

        /// <summary>
        /// Reference transaction location
        /// </summary>
        [JsonProperty("RTL", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string RefTransactionLocation { get; set; }

        /// <summary>
        /// Reference Transaction Terminal
        /// </summary>
        [JsonProperty("RTT", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string RefTransactionTerminal { get; set; }

        /// <summary>
        /// Reference Transaction Number
        /// </summary>
        [JsonProperty("RTN", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string RefTransactionNumber { get; set; }

        /// <summary>
        /// Reference to the fiscal document
        /// </summary>
        [JsonProperty("RFN", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string RefFiscalNumber { get; set; }

        /// <summary>
        /// Document type and number travel as strings and are omitted when null.
        /// </summary>
        [JsonProperty("DT", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string DocumentType { get; set; }

        [JsonProperty("DN", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string DocumentNumber { get; set; }

        /// <summary>
        /// Non fiscal signed text
        /// </summary>
        [JsonProperty("NFS", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string NonFiscalSigned { get; set; }

        /// <summary>
        /// Non fiscal text that is not signed
        /// </summary>
        [JsonProperty("NF", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string NonFiscal { get; set; }

        /// <summary>
        /// Transaction point and the total are sent as preformatted strings.
        /// </summary>
        [JsonProperty("TP", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string TransactionPoint { get; set; }

        [JsonProperty("T", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Total { get; set; }

        [JsonProperty("PosA", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public System.Collections.Generic.List<PositionLine> Positions { get; set; }

        /// <summary>
        /// As an int with Ignore, a count of 0 is omitted from the JSON.
        /// </summary>
        [JsonProperty("PosC", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int PositionsCount { get; set; }

        [JsonProperty("PayA", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public System.Collections.Generic.List<Payment> Payments { get; set; }

        [JsonProperty("TaxA", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public System.Collections.Generic.List<Tax> TaxArray { get; set; }

        [JsonProperty("Rsn", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Reason { get; set; }
    }
}
