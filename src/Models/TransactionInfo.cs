/*
 * Holds a fiscal transaction and its completion response, serialized to JSON under short keys. The
 * constructor copies date, location, terminal, transaction number, fiscal number and document
 * number out of the two objects, so they sit at the top level beside the full request and
 * response.
 */
using Newtonsoft.Json;
using Brarovo.Front.Api.EfstaFr.Service.Project.EfstaFrProtocol;
using System;
using System.Linq;

namespace Brarovo.Front.Api.EfstaFr.Models
{
    internal sealed class TransactionInfo
    {
        /// <summary>
        /// DefaultValueHandling.Ignore omits null strings, so each unset short-key field produces
        /// no key at all in the JSON.
        /// </summary>
        [JsonProperty("D", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string DateTime { get; set; } = null;

        [JsonProperty("TL", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string TransactionLocation { get; set; } = null;

        [JsonProperty("TT", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string TransactionTerminal { get; set; } = null;

        [JsonProperty("TN", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string TransactionNumber { get; set; } = null;

        [JsonProperty("FN", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string FiscalNumber { get; set; } = null;

        /// <summary>
        /// The constructor does not fill DocumentType, so it stays null and is left out of the JSON
        /// unless set directly.
        /// </summary>
        [JsonProperty("DT", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string DocumentType { get; set; } = null;

        [JsonProperty("DN", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string DocumentNumber { get; set; } = null;

        /// <summary>
        /// Unlike the short keys, these two are always written, as JSON null when unset.
        /// </summary>
        [JsonProperty("Transaction")]
        public Transaction TransactionData { get; set; } = null;

        [JsonProperty("TransactionResponse")]
        public RootTransactionCompletion TransactionResponseData { get; set; } = null;

        public TransactionInfo() { }

        /// <summary>
        /// Date, location and terminal come from the request's receipt, while transaction and
        /// document numbers come from the response. Single throws unless exactly one fiscal tag is
        /// named "FN", and a null part of either object throws NullReferenceException.
        /// </summary>
        public TransactionInfo(Transaction tra, RootTransactionCompletion trac)
        {
            DateTime = tra.SimpleReceipt.DateTime;
            TransactionLocation = tra.SimpleReceipt.TransactionLocation;
            TransactionTerminal = tra.SimpleReceipt.TransactionTerminal;
            TransactionNumber = trac.TraC.SimpleReceipt.TransactionNumber;
            FiscalNumber = trac.TraC.FiscalData.FiscalTag.Single(tag => tag.Name == "FN").Value;
            DocumentNumber = trac.TraC.SimpleReceipt.DocumentNumber;
            TransactionData = tra;
            TransactionResponseData = trac;
        }
    }
}
