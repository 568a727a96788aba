using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.EfstaFr.Service.Project.EfstaFrProtocol;

namespace Brarovo.Front.Api.EfstaFr.Interfaces
{
    /// <summary>
    /// Вызовы EFR с кэшированием операций при недоступности сервиса
    /// </summary>
    internal interface ICachedAPIRequestService
    {
        /// <summary>
        /// Конфигурация
        /// </summary>
        void Configure();

        /// <summary>
        /// Запись в аудит
        /// </summary>
        /// <param name="auditEvent"></param>
        /// <param name="user"></param>
        /// <param name="descriptionParams"></param>
        void RegisterAudit(AuditEvent auditEvent, IUser user = null, params object[] descriptionParams);
    }
}
