using System.Collections.Generic;
using Brarovo.Front.Api.EfstaFr.Service.Project.EfstaFrProtocol;
using Brarovo.Front.Api.Data.Orders;

namespace Brarovo.Front.Api.EfstaFr.Service.Project.ItemFactory
{
    /// <summary>
    /// Обёртка, предоставляющая информацию о позиции заказа - услуге.
    /// </summary>
    internal class ServicePositionLine : PositionLine
    {
        /// <summary>
        /// Only the cost is known for a service; quantity and price stay null for the terminal to
        /// compute.
        /// </summary>
        private ServicePositionLine(IOrderServiceItem serviceItem)
            : base(serviceItem.Service,
                   serviceItem.Cost,
                   quantity: null, //Серверу не известна цена услуги, эквайринго-терминал должен будет её сам посчитать
                   price: null, //Серверу не известна цена для продавца услуги, эквайринго-терминал должен будет её сам посчитать
                   serviceItem.TaxPercent,
                   0 /*для дочерней позиции - ноль*/)
        {
        }

        /// <summary>
        /// Получить все позиции заказа из представленного пункта заказа.
        /// </summary>
        /// <param name="serviceItem">Пункт заказа.</param>
        /// <returns>Перечень позиций заказа.</returns>
        internal static IEnumerable<PositionLine> FromOrderRootItem(IOrderServiceItem serviceItem)
        {
            // A service always yields exactly one line and never any modifier lines.
            yield return new ServicePositionLine(serviceItem);
        }
    }
}
