/*
 * Extension helpers for orders: finding the restaurant section that holds an order's first table,
 * choosing a display label for the order type, and getting the catalog product behind any
 * supported order item kind.
 */
using System;
using Brarovo.Front.Api.Data.Assortment;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.EfstaFr.Resources;
using Brarovo.Front.Api.EfstaFr.Service.Project.Helpers;
using Brarovo.Front.Api.Data.Organization.Sections;
using System.Linq;

namespace Brarovo.Front.Api.EfstaFr.Extension
{
    internal static class OrderRootItemExtension
    {
        /// <summary>
        /// Throws when order is null and takes the first table; an order with no tables has no
        /// section. More than one section holding that table throws.
        /// </summary>
        public static IRestaurantSection GetFirstSectionOrDefault(this IOrder order)
        {
            // Sections are searched only within the current terminal group that RestaurantHelpers
            // supplies.
            return order != null
                ? PluginContext.Operations
                .GetTerminalsGroupRestaurantSections(RestaurantHelpers.CurrentGroup)
                .SingleOrDefault(s => s.Tables.Contains(order.Tables.FirstOrDefault()))
                : throw new ArgumentNullException(nameof(order));
        }


        public static string GetFriendlyName(this IOrder order)
        {
            // Delivery orders get the Delivery resource text; every other order gets the Order
            // text.
            return order is IDeliveryOrder ? EfstaFrResources.Delivery : EfstaFrResources.Order;
        }
        public static IProduct GetProduct(this IOrderRootItem item)
        {
            // The first matching case wins, so the compound case is tested before the plain
            // product case. Only the primary component's product is returned; the other components
            // are ignored.
            switch (item)
            {
                case IOrderCompoundItem compoundItem:
                    return compoundItem.PrimaryComponent.Product; 

                case IOrderProductItem productItem:
                    return productItem.Product;

                case IOrderServiceItem serviceItem:
                    return serviceItem.Service;

                // A null item matches no type pattern and lands here, where item.GetType() throws
                // NullReferenceException instead of the out-of-range exception.
                default:
                    throw new ArgumentOutOfRangeException(nameof(item), item.GetType().FullName, "Order item type is not supported.");
            }
        }
    }
}
