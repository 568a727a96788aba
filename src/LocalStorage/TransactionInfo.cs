/*
 * Compact JSON record of a completed fiscal transaction, built from the sent transaction and its
 * completion reply. Properties serialize under short keys, and null ones are omitted.
 */
using System.Linq;
using Newtonsoft.Json;
using Brarovo.Front.Api.EfstaFr.EfstaFrProtocol;

namespace Brarovo.Front.Api.EfstaFr.LocalStorage
{
  internal sealed class TransactionInfo
  {
    [JsonProperty("D", DefaultValueHandling = DefaultValueHandling.Ignore)]
    public string DateTime { get; set; }

    [JsonProperty("TL", DefaultValueHandling = DefaultValueHandling.Ignore)]
    public string TransactionLocation { get; set; }

    [JsonProperty("TT", DefaultValueHandling = DefaultValueHandling.Ignore)]
    public string TransactionTerminal { get; set; }

    [JsonProperty("TN", DefaultValueHandling = DefaultValueHandling.Ignore)]
    public string TransactionNumber { get; set; }

    [JsonProperty("FN", DefaultValueHandling = DefaultValueHandling.Ignore)]
    public string FiscalNumber { get; set; }

    /// <summary>
    /// DocumentType is not set by the constructor, so it stays null and is omitted unless assigned
    /// elsewhere.
    /// </summary>
    [JsonProperty("DT", DefaultValueHandling = DefaultValueHandling.Ignore)]
    public string DocumentType { get; set; }

    [JsonProperty("DN", DefaultValueHandling = DefaultValueHandling.Ignore)]
    public string DocumentNumber { get; set; }

    /// <summary>
    /// The parameterless constructor lets the JSON deserializer create instances.
    /// </summary>
    public TransactionInfo()
    {
    }

    /// <summary>
    /// Date, location and terminal come from the request; transaction number, fiscal number and
    /// document number come from the completion reply.
    /// </summary>
    public TransactionInfo(Transaction tra, RootTransactionCompletion trac)
    {
      DateTime = tra.SimpleReceipt.DateTime;
      TransactionLocation = tra.SimpleReceipt.TransactionLocation;
      TransactionTerminal = tra.SimpleReceipt.TransactionTerminal;
      TransactionNumber = trac.TraC.SimpleReceipt.TransactionNumber;
      // Single throws unless exactly one fiscal tag is named FN.
      FiscalNumber = trac.TraC.FiscalData.FiscalTag.Single(tag => tag.Name == "FN").Value;
      DocumentNumber = trac.TraC.SimpleReceipt.DocumentNumber;
    }
  }
}
