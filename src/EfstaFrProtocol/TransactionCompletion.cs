using System.Collections.Generic;
using Newtonsoft.Json;

namespace Brarovo.Front.Api.EfstaFr.EfstaFrProtocol
{
	/// <summary>
	/// Root of the service response. The completion is nested under "TraC" and is null if that key
	/// is absent.
	/// </summary>
	internal sealed class RootTransactionCompletion
	{
		/// <summary>
		/// Ответ транзакции
		/// </summary>
		[JsonProperty]
		public TransactionCompletion TraC { get; set; }
	}

	/// <summary>
	/// Результат обработки транзакции.
	/// </summary>
	internal sealed class TransactionCompletion
	{
		/// <summary>
		/// Последовательный номер транзакции для отслеживания последовательности транзакций на стороне устройства фискализации, указывается в TransactionCompletion.SequenceNumber.
		/// Например TransactionCompletion.SequenceNumber будет равен ожидаемому после параметра ResultCode.
		/// Если TransactionCompletion.SequenceNumber &lt; ожидаемой последовательности происходит атака или сбой (что-то куда-то посылалось, но до процессора не дошло) - необходимо отправить транзакцию с кодом ошибки OutOfSequenceNumber.
		/// Если TransactionCompletion.SequenceNumber &gt; ожидаемой последовательности - происходит сбой отправки транзакции и нужно отправить транзакцию с кодом ошибки MissingTransaction.
		/// (если TransactionCompletion.SequenceNumber меньше отправленного - case транзакции уже выполнялся)
		/// </summary>
		[JsonProperty("SQ")]
		public int SequenceNumber { get; set; }

		/// <summary>
		/// Результат транзакции.
		/// </summary>
		[JsonProperty]
		public Result Result { get; set; }

		/// <summary>
		/// Распечатанная позиция/счет/отчет.
		/// </summary>
		[JsonProperty("ESR")]
		public SimpleReceipt SimpleReceipt { get; set; }

		/// <summary>
		/// Фискальные данные транзакции.
		/// </summary>
		[JsonProperty("Fis")]
		public FiscalData FiscalData { get; set; }

		/// <summary>
		/// Информация о закрытии смены (Z-отчет).
		/// </summary>
		[JsonProperty("Z")]
		public ZInfo ZInfo { get; set; }
	}

	/// <summary>
	/// Фискальные данные транзакции.
	/// </summary>
	public sealed class FiscalData
	{
		/// <summary>
		/// Подписываемые данные.
		/// </summary>
		[JsonProperty]
		public string Payload { get; set; }

		/// <summary>
		/// Подпись данных.
		/// </summary>
		[JsonProperty]
		public string Signature { get; set; }

		/// <summary>
		/// Фискальные теги.
		/// </summary>
		[JsonProperty("Tag")]
		public List<FiscalTag> FiscalTag { get; set; }
	}

	/// <summary>
	/// Фискальный тег.
	/// </summary>
	public sealed class FiscalTag
	{
		/// <summary>
		/// Имя тега.
		/// </summary>
		[JsonProperty]
		public string Name { get; set; }

		/// <summary>
		/// Значение тега.
		/// </summary>
		[JsonProperty]
		public string Value { get; set; }

		/// <summary>
		/// Подпись тега.
		/// </summary>
		[JsonProperty]
		public string Label { get; set; }
	}

	/// <summary>
	/// Информация о закрытии смены (Z-отчет).
	/// </summary>
	public sealed class ZInfo
	{
		/// <summary>
		/// Период закрытия.
		/// </summary>
		[JsonProperty("Per")]
		public string ClosurePeriod { get; set; }

		/// <summary>
		/// Номер Z-отчета.
		/// </summary>
		[JsonProperty("ZI")]
		public string ZReportIndex { get; set; }

		/// <summary>
		/// Итоговая сумма.
		/// </summary>
		[JsonProperty("T")]
		public string Total { get; set; }

		/// <summary>
		/// Дата/время последнего закрытия.
		/// </summary>
		[JsonProperty("LastD")]
		public string LastClosureDateTime { get; set; }

		/// <summary>
		/// Последний последовательный номер транзакции.
		/// </summary>
		[JsonProperty("LastSQ")]
		public int LastSequenceNumber { get; set; }

		/// <summary>
		/// Налоги Z-отчета.
		/// </summary>
		[JsonProperty("ZTaxA")]
		public List<ZTax> ZTaxArray { get; set; }
	}

	/// <summary>
	/// Налог Z-отчета.
	/// </summary>
	public sealed class ZTax
	{
		/// <summary>
		/// Цена.
		/// </summary>
		[JsonProperty("Pri")]
		public string Price { get; set; }

		/// <summary>
		/// Сумма.
		/// </summary>
		[JsonProperty("Amt")]
		public string Amount { get; set; }
	}
}
