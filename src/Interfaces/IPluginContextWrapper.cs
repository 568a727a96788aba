namespace Brarovo.Front.Api.EfstaFr.Interfaces
{
    /// <summary>
    /// Контекст плагина
    /// </summary>
    internal interface IPluginContextWrapper
    {
        /// <summary>
        /// Логирование
        /// </summary>
        ILog Log { get; }

        /// <summary>
        /// Операции над основными сущностями системы
        /// </summary>
        IOperationService Operation { get; }

        /// <summary>
        /// Интеграция с внешними системами через различные интерфейсы сторонних устройств
        /// </summary>
        IPluginIntegrationService Integration { get; }

        /// <summary>
        /// Уведомления
        /// </summary>
        INotificationService Notification { get; }
    }
}
