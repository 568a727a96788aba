namespace Brarovo.Front.Api.EfstaFr.Interfaces
{
    /// <summary>
    /// Service with an explicit lifetime: Start when the plugin loads, Stop when it unloads.
    /// </summary>
    internal interface IHostedService
    {
        /// <summary>
        /// Запуск службы
        /// </summary>
        void Start();
        
        /// <summary>
        /// Остановка службы
        /// </summary>
        void Stop();
    }
}
