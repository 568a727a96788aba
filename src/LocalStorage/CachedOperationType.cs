using System.Data.SqlServerCe;
using Brarovo.Front.Api.EfstaFr.EfstaFrProtocol;

namespace Brarovo.Front.Api.EfstaFr.LocalStorage
{
	/// <summary>
	/// Тип кэшированной операции.
	/// </summary>
	public enum CachedOperationType
	{
		/// <summary>
		/// Аудит.
		/// </summary>
		Audit,
		/// <summary>
		/// Конфигурация.
		/// </summary>
		Configuration
	}
}
