using Newtonsoft.Json;

namespace Brarovo.Front.Api.EfstaFr.EfstaFrProtocol
{
	/// <summary>
	/// Информация об оплате заказа. Сумму к оплате может быть произвольной для позиции, например: оплата 10 евро наличными/оплата 20 евро картой.
	/// </summary>
	public sealed class Payment
	{
		/// <summary>
		/// Описание формы оплаты.
		/// </summary>
		[JsonProperty("Dsc", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public string Description { get; set; }

		/// <summary>
		/// Сумма оплаты на указанных условиях (может быть отрицательной для отражения сдачи/возврата).
		/// </summary>
		[JsonProperty("Amt", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public string Amount { get; set; }

		/// <summary>
		/// Поле для указания того, что объект - оплата заказа, всегда "Pay".
		/// </summary>
		[JsonProperty("_")]
		public string TypeName { get; set; } = "Pay";
	}
}
