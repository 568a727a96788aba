using System.Runtime.Serialization;
using System.Linq.Expressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Brarovo.Front.Api.EfstaFr.EfstaFrProtocol
{
	/// <summary>
	/// Код результата завершния операции.
	/// </summary>
	[JsonConverter(typeof(StringEnumConverter))]
	public enum ResultCode
	{
		/// <summary>
		/// Операция выполнена успешно.
		/// </summary>
		[EnumMember(Value = "OK")]
		OK,

		/// <summary>
		/// Операция отменена.
		/// </summary>
		[EnumMember(Value = "NO")]
		NO,

		/// <summary>
		/// Ошибка выполнения операции.
		/// </summary>
		[EnumMember(Value = "BAD")]
		BAD
	}

	/// <summary>
	/// Тип позиции заказа.
	/// </summary>
	[JsonConverter(typeof(StringEnumConverter))]
	public enum PositionType
	{
		/// <summary>
		/// Блюдо
		/// </summary>
		[EnumMember(Value = "Pos")]
		Pos = 0,

		/// <summary>
		/// Модификатор блюда
		/// </summary>
		[EnumMember(Value = "Mod")]
		Mod = 1,

		/// <summary>
		/// Аддитивный модификатор
		/// </summary>
		[EnumMember(Value = "Lin")]
		Lin = 2
	}
}
