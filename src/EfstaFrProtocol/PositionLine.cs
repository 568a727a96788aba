using System;
using System.Linq;
using Newtonsoft.Json;
using Brarovo.Front.Api.Data.Assortment;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.EfstaFr.Helpers;
using Brarovo.Front.Api.EfstaFr.Resources;

namespace Brarovo.Front.Api.EfstaFr.EfstaFrProtocol
{
	/// <summary>
	/// Информация о позиции заказа.
	/// </summary>
	public class PositionLine
	{
		/// <summary>
		/// Тип позиции заказа.
		/// </summary>
		[JsonProperty("_")]
		public PositionType Type { get; set; }

		/// <summary>
		/// Однозначный индекс номера строки в заказе.
		/// </summary>
		[JsonProperty("PN", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public string PositionNumber { get; set; }
		
		/// <summary>
		/// Описание позиции заказа, например: название продукта или скидки/наценки.
		/// </summary>
		[JsonProperty("Dsc", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public string Description { get; set; }

		/// <summary>
		/// Сумма позиции.
		/// </summary>
		[JsonProperty("Amt", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public string Amount { get; set; }
		
		/// <summary>
		/// Количество продукции позиции в заказе.
		/// </summary>
		[JsonProperty("Qty", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public string Quantity { get; set; }
		
		/// <summary>
		/// Цена позиции.
		/// </summary>
		[JsonProperty("Pri", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public string Price { get; set; }
		
		/// <summary>
		/// Размер скидки/наценки в процентах, может быть <value>null</value> только если <see cref="Type"/> это <see cref="PositionType.Mod"/>.
		/// </summary>
		[JsonProperty("Prc", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public string Percent { get; set; }

		/// <summary>
		/// Группа НДС, используется в тегах позиций и модификаций.
		/// </summary>
		[JsonProperty("TaxG", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public string TaxGroup { get; set; }

		/// <summary>
		/// Конструктор по умолчанию.
		/// </summary>
		public PositionLine() { }

        // Для созданиия позиции на основе продукта.
        protected PositionLine(IProduct product, decimal cost, decimal? quantity, decimal? price, decimal? taxPercent, int lineIndex = 0)
        {
            // The number set here is later replaced by sequential numbering in the factory.
            Type = PositionType.Pos;
            PositionNumber = lineIndex.ToString();
            Description = product.Name;
            Amount = cost.ToMoneyString();
            Quantity = quantity?.ToQuantityString();
            Price = price?.ToMoneyString();
            TaxGroup = GetTaxGroup(taxPercent);
        }

		/// <summary>
		/// A null tax rate maps to the single zero-percent default tax item. If no zero-percent
		/// item is configured, or several are, Single throws. A rate missing from the defaults
		/// throws InvalidOperationException, so every item's tax rate must be configured.
		/// </summary>
		private static string GetTaxGroup(decimal? taxPercent)
		{
			if (taxPercent == null)
				return SettingsHelpers.DefaultTaxItems.Single(t => t.TaxPercent == 0).TaxId;

			var taxItem = SettingsHelpers.DefaultTaxItems.SingleOrDefault(t => t.TaxPercent == taxPercent.Value);
			return taxItem?.TaxId ?? throw new InvalidOperationException(string.Format(EfstaFrResources.UnknownTaxRateFormat, taxPercent.Value));
		}
	}
}
