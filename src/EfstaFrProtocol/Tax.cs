using Newtonsoft.Json;

namespace Brarovo.Front.Api.EfstaFr.EfstaFrProtocol
{
	/// <summary>
	/// Информация о налоге
	/// </summary>
	public sealed class Tax
	{
		/// <summary>
		/// Группа НДС, используется в тегах позиций и модификаций.
		/// </summary>
		[JsonProperty("TaxG", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public string TaxGroup { get; set; }

		/// <summary>
		/// Величина налога в процентах, необходимо для расчета мод, так как налог рассчитывается с чистой суммы.
		/// </summary>
		[JsonProperty("Prc", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public string Percent { get; set; }

		/// <summary>
		/// Сумма без учета налога.
		/// </summary>
		[JsonProperty("Net", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public string ExcludingTaxAmount { get; set; }

		/// <summary>
		/// Сумма налога - находится в представлении чека.
		/// </summary>
		[JsonProperty("TAmt", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public string TaxAmount { get; set; }

		/// <summary>
		/// Сумма с учетом налога - находится в представлении чека.
		/// </summary>
		[JsonProperty("Amt", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public string IncludingTaxAmount { get; set; }

		/// <summary>
		/// Обязательный тег для корректной работы десериализатора.
		/// </summary>
		[JsonProperty("_")]
		public string TypeName { get; set; } = "Tax";
	}
}
