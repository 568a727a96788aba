using System.Collections.Generic;

using Newtonsoft.Json;


namespace Brarovo.Front.Api.EfstaFr.EfstaFrProtocol
{
	/// <summary>
	/// Результат выполнения запроса.
	/// </summary>
	public sealed class Result
	{
		/// <summary>
		/// Код результата обработки запроса фронтом или устройством фискализации.
		/// </summary>
		[JsonProperty("RC")]
		public ResultCode ResultCode { get; set; }

		/// <summary>
		/// Код ошибки устройства фискализации.
		/// </summary>
		[JsonProperty]
		public string ErrorCode { get; set; }

		/// <summary>
		/// Информация об ошибке.
		/// </summary>
		[JsonProperty]
		public string UserMessage { get; set; }

		/// <summary>
		/// Информация о выполнении запроса (в случае выполнения запроса с предупреждениями).
		/// </summary>
		[JsonProperty("Warning")]
		public List<string> DebugMessage { get; set; }
	}
}
