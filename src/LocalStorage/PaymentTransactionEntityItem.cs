/*
 * Stores one payment transaction per row, keyed by the order's Guid, with the transaction details
 * kept as text and the receipt kept compressed in a byte column. The readable receipt is rebuilt
 * from those bytes on each read of Receipt, which is written to JSON but is not a database column.
 */
using Newtonsoft.Json;
using Brarovo.Front.Api.EfstaFr.Service.Project.Helpers;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace Brarovo.Front.Api.EfstaFr.LocalStorage
{
    [Table("PaymentTransactions")]
    [System.Data.Linq.Mapping.Table(Name = "PaymentTransactions")]
    public sealed class PaymentTransactionEntityItem
    {
        [Key]
        [System.Data.Linq.Mapping.Column(IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        [JsonProperty("OrderId")]
        [System.Data.Linq.Mapping.Column]
        public Guid OrderId { get; set; }

        [JsonProperty("TransactionInfo")]
        [System.Data.Linq.Mapping.Column]
        public string TransactionInfo { get; set; }

        /// <summary>
        /// NotMapped with no setter, so EF neither loads nor saves it, and every access
        /// decompresses ReceiptByte again.
        /// </summary>
        [NotMapped]
        [JsonProperty("Receipt")]
        public string Receipt
        {
            get 
            {
                return Compressor.Unzip(ReceiptByte);
            }
        }

        [System.Data.Linq.Mapping.Column]
        public byte[] ReceiptByte { get; set; }

        public PaymentTransactionEntityItem() { }
        /// <summary>
        /// The receipt is compressed once here and only the bytes are persisted; the migration
        /// limits that column to 4000 bytes.
        /// </summary>
        public PaymentTransactionEntityItem(Guid orderId, string transactionInfo, string receipt)
        {
            OrderId = orderId;
            TransactionInfo = transactionInfo;
            ReceiptByte = Compressor.Zip(receipt);
        }
    }
}
