/*
 * Produces the position line for an ordinary product item, followed by lines for its non-deleted
 * assigned modifiers, in that order.
 */
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.EfstaFr.EfstaFrProtocol;
using Brarovo.Front.Api.EfstaFr.Helpers;

namespace Brarovo.Front.Api.EfstaFr.ItemFactory
{
  internal sealed class OrderProductItem : PositionLine
  {
    internal static IEnumerable<PositionLine> FromOrderRootItem(IOrderProductItem productItem)
    {
      yield return new OrderProductItem(productItem);
      // The count check only skips building an empty query; deleted modifiers are filtered the
      // same way as in ModifierPositionLine.FromOrderRootItem.
      if (productItem.AssignedModifiers.Count > 0)
      {
        var modifiers = productItem.AssignedModifiers.Where(modifierItem => !modifierItem.Deleted)
         .Select(modifierItem => new ModifierPositionLine(modifierItem));
        foreach (var modifier in modifiers)
          yield return modifier;
      }
    }

    private OrderProductItem(IOrderProductItem item)
      : base(item.Product, item.Cost, item.Amount, item.Price, item.TaxPercent)
    {
    }
  }
}
