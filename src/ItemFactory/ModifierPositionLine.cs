/*
 * Turns order modifiers into receipt position lines, skipping deleted ones; each line takes the
 * modifier's product, cost, amount, price and tax percent.
 */
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.EfstaFr.EfstaFrProtocol;

namespace Brarovo.Front.Api.EfstaFr.ItemFactory
{
  internal class ModifierPositionLine : PositionLine
  {
    internal ModifierPositionLine(IOrderModifierItem modifierItem)
      : base(modifierItem.Product, modifierItem.Cost, modifierItem.Amount, modifierItem.Price, modifierItem.TaxPercent)
    {
    }

    internal static IEnumerable<PositionLine> FromOrderRootItem(IReadOnlyList<IOrderModifierItem> orderModifiers)
    {
      // Lazy LINQ query; an empty list yields no lines.
      return orderModifiers.Where(modifierItem => !modifierItem.Deleted).Select(modifierItem => new ModifierPositionLine(modifierItem));
    }
  }
}
