using System.Collections.Generic;
using Newtonsoft.Json;

namespace Brarovo.Front.Api.EfstaFr.EfstaFrProtocol
{
	/// <summary>
	/// Транзакция, содержащая кассовый чек.
	/// </summary>
	internal sealed class SimpleReceipt : RequestBase
	{
		/// <summary>
		/// Дата/время проведения транзакции на основании (часть) Transaction.SimpleReceipt дополнительна информации.
		/// </summary>
		[JsonProperty("D", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public string DateTime { get; set; }

		/// <summary>
		/// Номер транзакции, начинается с 1 и увеличивается на единицу с каждой следующей транзакцией.
		/// Для transactionError будет заполнено не final.
		/// </summary>
		[JsonProperty("TN", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public string TransactionNumber { get; set; }

		/// <summary>
		/// Признак того, что транзакция является аннулированием предыдущей (отмена оплаты заказа).
		/// </summary>
		[JsonProperty("Void", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public bool VoidTransaction { get; set; }

		/// <summary>
		/// Для аннулирования. Дата/время оригинальной транзакции, которая аннулируется.
		/// </summary>
		[JsonProperty("RD", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public string RefDateTime { get; set; }

		/// <summary>
		/// Для аннулирования. Код торговой точки оригинальной транзакции, которая аннулируется.
		/// </summary>
		[JsonProperty("RTL", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public string RefTransactionLocation { get; set; }

		/// <summary>
		/// Для аннулирования. Код кассы оригинальной транзакции, которая аннулируется.
		/// </summary>
		[JsonProperty("RTT", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public string RefTransactionTerminal { get; set; }

		/// <summary>
		/// Для аннулирования. Номер оригинальной транзакции, которая аннулируется.
		/// </summary>
		[JsonProperty("RTN", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public string RefTransactionNumber { get; set; }

		/// <summary>
		/// Для аннулирования. Фискальный номер оригинальной транзакции, которая аннулируется.
		/// </summary>
		[JsonProperty("RFN", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public string RefFiscalNumber { get; set; }

		/// <summary>
		/// Тип документа: 3 - фискальный чек.
		/// </summary>
		[JsonProperty("DT", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public string DocumentType { get; set; }

		/// <summary>
		/// Номер документа - общий для всех кассиров (но разный для всех касс).
		/// </summary>
		[JsonProperty("DN", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public string DocumentNumber { get; set; }

		/// <summary>
		/// Значение будет использоваться для отображения последнего представления отправленной транзакции.
		/// Тип документа: оба - нефискальный чек под именем отчета.
		/// </summary>
		[JsonProperty("NFS", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public string NonFiscalSigned { get; set; }

		/// <summary>
		/// Тип документа: 1 - нефискальный чек.
		/// </summary>
		[JsonProperty("NF", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public string NonFiscal { get; set; }

		/// <summary>
		/// Описывает транзакцию, например: "#123" - кассовый чек для заказа #123/"Report" - кассовый чек для открытия/закрытия кассовой смены.
		/// </summary>
		[JsonProperty("TP", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public string TransactionPoint { get; set; }

		/// <summary>
		/// Итоговая сумма заказа (нельзя использовать).
		/// </summary>
		[JsonProperty("T", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public string Total { get; set; }

		/// <summary>
		/// Позиции заказа.
		/// </summary>
		[JsonProperty("PosA", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public List<PositionLine> Positions { get; set; }

		/// <summary>
		/// Число позиций в заказе типа <see cref="PositionType.Pos"/>.
		/// </summary>
		[JsonProperty("PosC", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public int PositionsCount { get; set; }

		/// <summary>
		/// Список типов оплат заказа.
		/// </summary>
		[JsonProperty("PayA", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public List<Payment> Payments { get; set; }

		/// <summary>
		/// Список налогов заказа.
		/// </summary>
		[JsonProperty("TaxA", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public List<Tax> TaxArray { get; set; }

		/// <summary>
		/// Причина отмены заказа.
		/// </summary>
		[JsonProperty("Rsn", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public string Reason { get; set; }
	}
}
