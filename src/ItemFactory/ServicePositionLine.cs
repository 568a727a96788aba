/*
 * Wraps an order service item as exactly one position line.
 */
using System.Collections.Generic;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.EfstaFr.EfstaFrProtocol;
using Brarovo.Front.Api.EfstaFr.Helpers;

namespace Brarovo.Front.Api.EfstaFr.ItemFactory
{
  internal class ServicePositionLine : PositionLine
  {
    /// <summary>
    /// Amount and price are passed as null; only the service, its cost and its tax percent reach
    /// the base line.
    /// </summary>
    private ServicePositionLine(IOrderServiceItem serviceItem)
      : base(serviceItem.Service, serviceItem.Cost, null, null, serviceItem.TaxPercent)
    {
    }

    internal static IEnumerable<PositionLine> FromOrderRootItem(IOrderServiceItem serviceItem)
    {
      yield return new ServicePositionLine(serviceItem);
    }
  }
}
