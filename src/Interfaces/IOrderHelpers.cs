using System;

namespace Brarovo.Front.Api.EfstaFr.Interfaces
{
    /// <summary>
    /// Подписка на изменения заказов для регистрации счетов и аудита в EFR
    /// </summary>
    internal interface IOrderHelpers
    {
        /// <summary>
        /// Подписка на изменения заказов
        /// </summary>
        IDisposable SubscribeOnOrderChanges();
    }
}
