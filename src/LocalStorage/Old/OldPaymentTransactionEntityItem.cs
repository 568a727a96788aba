/*
 * Maps rows of the legacy PaymentTransactions table, keyed by order id, with transaction info and
 * receipt text as strings.
 */
using System;
using Newtonsoft.Json;

namespace Brarovo.Front.Api.EfstaFr.LocalStorage.Old
{
    /// <summary>
    /// LINQ to SQL uses this mapping when OldStorage reads the table.
    /// </summary>
    [System.Data.Linq.Mapping.Table(Name = "PaymentTransactions")]
    internal sealed class OldPaymentTransactionEntityItem
    {
        [System.Data.Linq.Mapping.Column(Name = "OrderId", IsPrimaryKey = true, CanBeNull = false)]
        [JsonProperty("OrderId")]
        public Guid OrderId { get; set; }

        [System.Data.Linq.Mapping.Column(Name = "TransactionInfo")]
        [JsonProperty("TransactionInfo")]
        public string TransactionInfo { get; set; }

        [JsonProperty("Receipt")]
        [System.Data.Linq.Mapping.Column(Name = "Receipt")]
        public string Receipt { get; set; }

        /// <summary>
        /// LINQ to SQL needs the parameterless constructor to create instances when it reads rows.
        /// </summary>
        public OldPaymentTransactionEntityItem() { }

        public OldPaymentTransactionEntityItem(Guid orderId, string transactionInfo, string receipt)
        {
            OrderId = orderId;
            TransactionInfo = transactionInfo;
            Receipt = receipt;
        }
    }
}
