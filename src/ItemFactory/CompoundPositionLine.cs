/*
 * Expands a compound order item into receipt position lines: an optional title line, the common
 * modifiers, then each component followed by its own non-deleted modifiers. With two components,
 * each is billed for half the item amount.
 */
using System.Collections.Generic;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.EfstaFr.EfstaFrProtocol;

namespace Brarovo.Front.Api.EfstaFr.ItemFactory
{
  internal sealed class CompoundPositionLine : PositionLine
  {
    /// <summary>
    /// An iterator: lines are produced lazily as the caller enumerates, so the item is read at that
    /// time, not when the method is called.
    /// </summary>
    static internal IEnumerable<PositionLine> FromOrderRootItem(IOrderCompoundItem compoundItem)
    {
      var primary = compoundItem.PrimaryComponent;
      var secondary = compoundItem.SecondaryComponent;
      if (secondary != null)
      {
        yield return new PositionLine
        {
          Type = PositionType.Lin,
          Description = compoundItem.Template.Name
        };
      }
      if (compoundItem.CommonModifiers.Count > 0)
      {
          var compoundItemCommonModifiers = ModifierPositionLine.FromOrderRootItem(compoundItem.CommonModifiers);
          foreach (var modifier in compoundItemCommonModifiers)
              yield return modifier;
      }
      // Example: a two-component item with Amount 2 gives each component 1; a single-component
      // item keeps the full 2.
      var componentAmount = secondary != null ? compoundItem.Amount * 0.5m : compoundItem.Amount;
      yield return new CompoundPositionLine(primary, componentAmount);

      var primaryModifiers = ModifierPositionLine.FromOrderRootItem(primary.Modifiers);
      foreach (var modifier in primaryModifiers) yield return modifier;
      if (secondary != null)
      {
        yield return new CompoundPositionLine(secondary, componentAmount);
        var modifiers = ModifierPositionLine.FromOrderRootItem(secondary.Modifiers);
        foreach (var modifier in modifiers) yield return modifier;
      }
    }

    /// <summary>
    /// Takes product, cost, price and tax from the component, but the amount from the caller.
    /// </summary>
    private CompoundPositionLine(IOrderCompoundItemComponent component, decimal componentAmount)
      : base(component.Product, component.Cost, componentAmount, component.Price, component.TaxPercent)
    {
    }
  }
}
