using Newtonsoft.Json;

namespace Brarovo.Front.Api.EfstaFr.EfstaFrProtocol
{
	/// <summary>
	/// Wraps the receipt under "ESR" as the envelope object the service expects.
	/// </summary>
	internal sealed class Transaction
	{
		/// <summary>
		/// Кассовый чек в ответе устройства фискализации будет именоваться ESR (как и в запросе).
		/// </summary>
		[JsonProperty("ESR")]
		public SimpleReceipt SimpleReceipt { get; set; }
	}
}
