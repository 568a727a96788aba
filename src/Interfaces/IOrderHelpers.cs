using System;

namespace Brarovo.Front.Api.EfstaFr.Interfaces
{
    /// <summary>
    /// Затычка IOrderHelpers
    /// </summary>
    internal interface IOrderHelpers
    {
        /// <summary>
        /// Подписка на изменения заказов
        /// </summary>
        IDisposable SubscribeOnOrderChanges();
    }
}
