/*
 * Flattens a compound order item into position lines. For a two-component item it first emits a
 * name-only line, then the shared modifiers, then each component followed by its own non-deleted
 * modifiers. Each component gets half the item's amount when there are two.
 */
using System.Collections.Generic;
using Brarovo.Front.Api.EfstaFr.Service.Project.EfstaFrProtocol;
using Brarovo.Front.Api.Data.Orders;

namespace Brarovo.Front.Api.EfstaFr.Service.Project.ItemFactory
{
    /// <summary>
    /// Обёртка, представляющая позицию заказа - составное блюдо.
    /// </summary>
    internal sealed class CompoundPositionLine : PositionLine
    {
        /// <summary>
        /// Builds a line from one component using the amount the caller computed, not an amount
        /// read from the component.
        /// </summary>
        private CompoundPositionLine(IOrderCompoundItemComponent component, decimal componentAmount)
            : base(component.Product,
                   component.Cost,
                   componentAmount,
                   component.Price,
                   component.TaxPercent,
                   0 /*для дочерней позиции - ноль*/ )
        {
        }

        /// <summary>
        /// Получить все позиции заказа из представляющего главный пункт заказа поля составного блюда и его модификаторов.
        /// </summary>
        /// <param name="compoundItem">Корень составного блюда.</param>
        /// <returns>Перечень позиций заказа.</returns>
        internal static IEnumerable<PositionLine> FromOrderRootItem(IOrderCompoundItem compoundItem)
        {
            // Lines are produced lazily, so this body runs only when the caller enumerates the
            // result, and again on each enumeration.
            var primaryComponent = compoundItem.PrimaryComponent;
            var secondaryComponent = compoundItem.SecondaryComponent;
            if (secondaryComponent != null)
            {
                // Двойное составное блюдо UniMag.
                // Передаём как название позиции название блюда.
                yield return new PositionLine
                {
                    Type = PositionType.Lin,
                    Description = compoundItem.Template.Name
                };
            }

            if (compoundItem.CommonModifiers.Count > 0)
            {
                // Deleted modifiers are skipped inside ModifierPositionLine.FromOrderRootItem.
                foreach (var orderLine in ModifierPositionLine.FromOrderRootItem(compoundItem.CommonModifiers))
                {
                    yield return orderLine;
                }
            }

            // With two components each gets half: an Amount of 3 gives 1.5 to the primary and 1.5
            // to the secondary. With one component it keeps the full amount.
            var componentAmount = (secondaryComponent != null)
                ? compoundItem.Amount * 0.5m
                : compoundItem.Amount;
            yield return new CompoundPositionLine(primaryComponent, componentAmount);
            foreach (var orderLine in ModifierPositionLine.FromOrderRootItem(primaryComponent.Modifiers))
            {
                yield return orderLine;
            }

            if (secondaryComponent != null)
            {
                yield return new CompoundPositionLine(secondaryComponent, componentAmount);
                foreach (var orderLine in ModifierPositionLine.FromOrderRootItem(secondaryComponent.Modifiers))
                {
                    yield return orderLine;
                }
            }
        }
    }
}
