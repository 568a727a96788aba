/*
 * Reply shapes for transactions. RootTransactionCompletion reads a TraC object, and ReprintC reads
 * the same TransactionCompletion type from a ReprintC key. A completion carries the sequence
 * number, the result, the receipt block under ESR, the fiscal data and a ZInfo. Properties without
 * an explicit key use their C# names.
 */
using Newtonsoft.Json;

namespace Brarovo.Front.Api.EfstaFr.Service.Project.EfstaFrProtocol
{
    internal sealed class RootTransactionCompletion
    {
        [JsonProperty]
        public TransactionCompletion TraC { get; set; }
    }

    internal class ReprintC
    {
        [JsonProperty("ReprintC")]
        public TransactionCompletion TraC { get; set; }
    }

    internal sealed class TransactionCompletion
    {
        /// <summary>
        /// Cycle constant for daily closing of sales registers
        /// </summary>
        [JsonProperty("SQ")]
        public int SequenceNumber { get; set; }

        [JsonProperty]
        public Result Result { get; set; }

        [JsonProperty("ESR")]
        public SimpleReceipt SimpleReceipt { get; set; }

        [JsonProperty("Fis")]
        public FiscalData FiscalData { get; set; }

        [JsonProperty("Z")]
        public ZInfo ZInfo { get; set; }
    }
}
