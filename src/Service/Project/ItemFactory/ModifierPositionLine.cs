using Brarovo.Front.Api.EfstaFr.Service.Project.EfstaFrProtocol;
using Brarovo.Front.Api.Data.Orders;
using System.Collections.Generic;
using System.Linq;

namespace Brarovo.Front.Api.EfstaFr.Service.Project.ItemFactory
{
    /// <summary>
    /// Обёртка, предоставляющая информацию о позиции заказа - модификаторе.
    /// </summary>
    internal class ModifierPositionLine : PositionLine
    {
        #region Public methods

        /// <summary>
        /// The modifier keeps its own amount and price. It is not scaled by the amount of the item
        /// it belongs to.
        /// </summary>
        internal ModifierPositionLine(IOrderModifierItem modifierItem)
            : base(modifierItem.Product,
                modifierItem.Cost,
                modifierItem.Amount,
                modifierItem.Price,
                modifierItem.TaxPercent,
                0 /*для дочерней позиции - ноль*/)
        {
        }

        #endregion Public methods

        #region Internal methods

        /// <summary>
        /// Получить все позиции заказа из представляющего список модификаторов поля пункта заказа.
        /// </summary>
        /// <param name="orderModifiers">Список модификаторов.</param>
        /// <returns>Перечень позиций заказа.</returns>
        internal static IEnumerable<PositionLine> FromOrderRootItem(IReadOnlyList<IOrderModifierItem> orderModifiers)
        {
            // Deleted modifiers are skipped. The iterator is lazy, so a null list throws on the
            // first MoveNext rather than at the call.
            foreach (var modifierItem in orderModifiers.Where(modifierItem => !modifierItem.Deleted))
            {
                yield return new ModifierPositionLine(modifierItem);
            }
        }

        #endregion Internal methods
    }
}
