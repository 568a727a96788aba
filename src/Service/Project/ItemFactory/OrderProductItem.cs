using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.EfstaFr.Service.Project.EfstaFrProtocol;
using Brarovo.Front.Api.Data.Orders;

namespace Brarovo.Front.Api.EfstaFr.Service.Project.ItemFactory
{
    /// <summary>
    /// Обёртка, представляющая производимое позицию заказа - блюдо или напиток.
    /// </summary>
    internal sealed class OrderProductItem : PositionLine
    {
        private OrderProductItem(IOrderProductItem item)
            : base(item.Product,
                   item.Cost,
                   item.Amount,
                   item.Price,
                   item.TaxPercent,
                   0 /*для дочерней позиции - ноль*/)
        {
        }

        /// <summary>
        /// Все позиции заказа из представленного основного пункта,
        /// который представляет блюдо или напиток заказа.
        /// </summary>
        /// <param name="productItem">Блюдо в заказе.</param>
        /// <returns>Перечень дочерних позиций заказа.</returns>
        internal static IEnumerable<PositionLine> FromOrderRootItem(IOrderProductItem productItem)
        {
            // The product line always comes first, with its non-deleted assigned modifiers after
            // it in list order.
            yield return new OrderProductItem(productItem);

            if (productItem.AssignedModifiers.Count > 0)
            {
                // Deleted modifiers are dropped here just as in
                // ModifierPositionLine.FromOrderRootItem. Each modifier keeps its own amount.
                foreach (var assignedModifier in productItem.AssignedModifiers.Where(modifierItem => !modifierItem.Deleted))
                {
                    yield return new ModifierPositionLine(assignedModifier);
                }
            }
        }
    }
}
