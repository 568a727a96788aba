using Brarovo.Front.Api.EfstaFr.LocalStorage;

namespace Brarovo.Front.Api.EfstaFr.Interfaces
{
    /// <summary>
    /// Сервис кэширования
    /// </summary>
    internal interface ICacheService
    {
        /// <summary>
        /// Кэширует операцию <see cref="CachedOperationEntityItem"/> с задержкой в зависимости от кол-ва кэшированных операций
        /// </summary>
        /// <param name="operation"></param>
        /// <typeparam name="T"></typeparam>
        void CacheAndDelayIfEmpty<T>(T operation)
            where T : class;

        /// <summary>
        /// Кэширует операцию если она не пустая
        /// </summary>
        /// <param name="operation"></param>
        /// <typeparam name="T"></typeparam>
        bool CacheIfNotEmpty<T>(T operation)
            where T : class;
    }
}
