// Stand-in for the host till program's plug-in API (the host is not rebuilt): the data the plug-in
// reads, as interfaces, with the plain classes the in-memory host fills them with.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Brarovo.Front.Api.Data.Assortment;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Organization;
using Brarovo.Front.Api.Data.Organization.Sections;
using Brarovo.Front.Api.Data.Payments;

namespace Brarovo.Front.Api.Data.Assortment
{
    public interface IProduct
    {
        string Number { get; }
        string Name { get; }
    }

    public sealed class Product : IProduct
    {
        public string Number { get; set; }
        public string Name { get; set; }
    }

    public sealed class ProductGroup
    {
        public string Name { get; set; }
    }
}

namespace Brarovo.Front.Api.Data.Security
{
    public interface IUser
    {
        Guid Id { get; }
        string Name { get; }
        string Code { get; }
    }

    public sealed class User : IUser
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public string Name { get; set; }
        public string Code { get; set; }
        public string Pin { get; set; }
    }

    public interface ICredentials
    {
        IUser User { get; }
    }

    public sealed class Credentials : ICredentials
    {
        public Credentials(IUser user) => User = user;

        public IUser User { get; }
    }
}

namespace Brarovo.Front.Api.Data.Organization
{
    public sealed class AddressDetailed
    {
        public string Country { get; set; }
        public string City { get; set; }
        public string ZipCode { get; set; }
    }

    public sealed class Currency
    {
        public string IsoName { get; set; } = "EUR";
        public string Symbol { get; set; } = "€";
        public NumberFormatInfo FormatInfo => new NumberFormatInfo { CurrencySymbol = Symbol };
    }

    public interface IRestaurant
    {
        string Name { get; }
        string LegalName { get; }
        string LegalAddress { get; }
        AddressDetailed LegalAddressDetailed { get; }
        string Address { get; }
        string TaxId { get; }
        string AccountingReasonCode { get; }
        string DepartmentCode { get; }
        string RegistrationNumber { get; }
        Currency Currency { get; }
    }

    public sealed class Restaurant : IRestaurant
    {
        public string Name { get; set; }
        public string LegalName { get; set; }
        public string LegalAddress { get; set; }
        public AddressDetailed LegalAddressDetailed { get; set; }
        public string Address { get; set; }
        public string TaxId { get; set; }
        public string AccountingReasonCode { get; set; }
        public string DepartmentCode { get; set; }
        public string RegistrationNumber { get; set; }
        public Currency Currency { get; set; } = new Currency();
    }

    public interface ITerminal
    {
        Guid Id { get; }
        string Name { get; }
    }

    /// <summary>Terminals are the same terminal when their ids are equal.</summary>
    public sealed class Terminal : ITerminal
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        /// <summary>Loopback port of that terminal's host process, for external operations.</summary>
        public int Port { get; set; }

        public override bool Equals(object obj) => obj is ITerminal other && other.Id == Id;
        public override int GetHashCode() => Id.GetHashCode();
    }

    public interface ITerminalsGroup
    {
        ITerminal MainTerminal { get; }
    }

    public sealed class TerminalsGroup : ITerminalsGroup
    {
        public ITerminal MainTerminal { get; set; }
    }

    public interface IHostTerminalSettings
    {
        bool IsMainTerminal { get; }
        CultureInfo Culture { get; }
        CultureInfo UICulture { get; }
    }

    public sealed class HostTerminalSettings : IHostTerminalSettings
    {
        public bool IsMainTerminal { get; set; }
        public CultureInfo Culture { get; set; } = CultureInfo.InvariantCulture;
        public CultureInfo UICulture { get; set; } = CultureInfo.InvariantCulture;
    }
}

namespace Brarovo.Front.Api.Data.Organization.Sections
{
    public interface ITable
    {
        Guid Id { get; }
        int Number { get; }
    }

    public sealed class Table : ITable
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public int Number { get; set; }
        public override bool Equals(object obj) => obj is ITable other && other.Id == Id;
        public override int GetHashCode() => Id.GetHashCode();
    }

    public interface IRestaurantSection
    {
        string Name { get; }
        IReadOnlyList<ITable> Tables { get; }
    }

    public sealed class RestaurantSection : IRestaurantSection
    {
        public string Name { get; set; }
        public List<Table> Tables { get; set; } = new List<Table>();
        IReadOnlyList<ITable> IRestaurantSection.Tables => Tables;
    }
}

namespace Brarovo.Front.Api.Data.Payments
{
    public interface IPaymentType
    {
        string Name { get; }
        bool CanDisplayChange { get; }
    }

    public sealed class PaymentType : IPaymentType
    {
        public string Name { get; set; }
        public bool CanDisplayChange { get; set; }
        /// <summary>Cash or card: which list of the cheque task the host puts the payment in.</summary>
        public bool IsCash { get; set; }
    }

    public interface IPaymentItem
    {
        Guid Id { get; }
        decimal Sum { get; }
        bool IsPrepay { get; }
        bool IsProcessedExternally { get; }
        IPaymentType Type { get; }
    }

    public sealed class PaymentItem : IPaymentItem
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public decimal Sum { get; set; }
        public bool IsPrepay { get; set; }
        public bool IsProcessedExternally { get; set; }
        public PaymentType Type { get; set; }
        IPaymentType IPaymentItem.Type => Type;
    }
}

namespace Brarovo.Front.Api.Data.Orders
{
    public enum OrderStatus
    {
        OPENED,
        BILLED_UNCLOSED,
        CLOSED,
        DELETED
    }

    public interface IDiscountItem
    {
        decimal DiscountSum { get; }
    }

    public sealed class DiscountItem : IDiscountItem
    {
        public decimal DiscountSum { get; set; }
    }

    public interface IOrderModifierItem
    {
        IProduct Product { get; }
        decimal Cost { get; }
        decimal Amount { get; }
        decimal Price { get; }
        decimal? TaxPercent { get; }
        bool Deleted { get; }
    }

    public sealed class ModifierItem : IOrderModifierItem
    {
        public Product Product { get; set; }
        public decimal Amount { get; set; } = 1;
        public decimal Price { get; set; }
        public decimal Cost => Amount * Price;
        public decimal? TaxPercent { get; set; }
        public bool Deleted { get; set; }
        IProduct IOrderModifierItem.Product => Product;
    }

    public interface IOrderRootItem
    {
        Guid Id { get; }
        bool Deleted { get; }
    }

    public interface IOrderProductItem : IOrderRootItem
    {
        IProduct Product { get; }
        decimal Cost { get; }
        decimal Amount { get; }
        decimal Price { get; }
        decimal? TaxPercent { get; }
        IReadOnlyList<IOrderModifierItem> AssignedModifiers { get; }
    }

    public interface IOrderCompoundItemComponent
    {
        IProduct Product { get; }
        decimal Cost { get; }
        decimal Price { get; }
        decimal? TaxPercent { get; }
        IReadOnlyList<IOrderModifierItem> Modifiers { get; }
    }

    public interface ICompoundItemTemplate
    {
        string Name { get; }
    }

    public interface IOrderCompoundItem : IOrderRootItem
    {
        ICompoundItemTemplate Template { get; }
        decimal Amount { get; }
        IOrderCompoundItemComponent PrimaryComponent { get; }
        IOrderCompoundItemComponent SecondaryComponent { get; }
        IReadOnlyList<IOrderModifierItem> CommonModifiers { get; }
    }

    public interface IOrderServiceItem : IOrderRootItem
    {
        IProduct Service { get; }
        decimal Cost { get; }
        decimal? TaxPercent { get; }
    }

    public sealed class ProductItem : IOrderProductItem
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public bool Deleted { get; set; }
        public Product Product { get; set; }
        public decimal Amount { get; set; } = 1;
        public decimal Price { get; set; }
        public decimal? TaxPercent { get; set; }
        public List<ModifierItem> AssignedModifiers { get; set; } = new List<ModifierItem>();
        public decimal Cost => Amount * Price;
        IProduct IOrderProductItem.Product => Product;
        IReadOnlyList<IOrderModifierItem> IOrderProductItem.AssignedModifiers => AssignedModifiers;
    }

    public sealed class CompoundItemTemplate : ICompoundItemTemplate
    {
        public string Name { get; set; }
    }

    public sealed class CompoundItemComponent : IOrderCompoundItemComponent
    {
        public Product Product { get; set; }
        public decimal Price { get; set; }
        public decimal Cost { get; set; }
        public decimal? TaxPercent { get; set; }
        public List<ModifierItem> Modifiers { get; set; } = new List<ModifierItem>();
        IProduct IOrderCompoundItemComponent.Product => Product;
        IReadOnlyList<IOrderModifierItem> IOrderCompoundItemComponent.Modifiers => Modifiers;
    }

    public sealed class CompoundItem : IOrderCompoundItem
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public bool Deleted { get; set; }
        public CompoundItemTemplate Template { get; set; }
        public decimal Amount { get; set; } = 1;
        public CompoundItemComponent PrimaryComponent { get; set; }
        public CompoundItemComponent SecondaryComponent { get; set; }
        public List<ModifierItem> CommonModifiers { get; set; } = new List<ModifierItem>();
        ICompoundItemTemplate IOrderCompoundItem.Template => Template;
        IOrderCompoundItemComponent IOrderCompoundItem.PrimaryComponent => PrimaryComponent;
        IOrderCompoundItemComponent IOrderCompoundItem.SecondaryComponent => SecondaryComponent;
        IReadOnlyList<IOrderModifierItem> IOrderCompoundItem.CommonModifiers => CommonModifiers;
    }

    public sealed class ServiceItem : IOrderServiceItem
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public bool Deleted { get; set; }
        public Product Service { get; set; }
        public decimal Cost { get; set; }
        public decimal? TaxPercent { get; set; }
        IProduct IOrderServiceItem.Service => Service;
    }

    public interface IOrder
    {
        Guid Id { get; }
        int Number { get; }
        OrderStatus Status { get; }
        bool IsFastFoodOrder { get; }
        DateTime OpenTime { get; }
        IReadOnlyList<ITable> Tables { get; }
        IReadOnlyList<IOrderRootItem> Items { get; }
        IReadOnlyList<IPaymentItem> Payments { get; }
        IReadOnlyList<IDiscountItem> AppliedDiscounts { get; }
        /// <summary>Sum of the items before discounts.</summary>
        decimal FullSum { get; }
        /// <summary>Sum to pay, after discounts.</summary>
        decimal ResultSum { get; }
    }

    public interface IDeliveryOrder : IOrder
    {
    }

    /// <summary>An order of the in-memory host; Items holds ProductItem, CompoundItem or ServiceItem.</summary>
    public class Order : IOrder
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public int Number { get; set; }
        public OrderStatus Status { get; set; }
        public bool IsFastFoodOrder { get; set; }
        public DateTime OpenTime { get; set; } = DateTime.Now;
        public List<Table> Tables { get; set; } = new List<Table>();
        public List<IOrderRootItem> Items { get; set; } = new List<IOrderRootItem>();
        public List<PaymentItem> Payments { get; set; } = new List<PaymentItem>();
        public List<DiscountItem> AppliedDiscounts { get; set; } = new List<DiscountItem>();
        public Dictionary<string, string> ExternalData { get; } = new Dictionary<string, string>();
        public decimal FullSum => Items.Where(i => !i.Deleted).SelectMany(Lines).Sum(l => l.Sum);
        public decimal ResultSum => FullSum - AppliedDiscounts.Sum(d => d.DiscountSum);
        /// <summary>The lines an item puts on the cheque: the product or service, its components and modifiers.</summary>
        public static IEnumerable<(string Name, decimal Amount, decimal Sum)> Lines(IOrderRootItem item)
        {
            var modifiers = new List<ModifierItem>();
            switch (item)
            {
                case ProductItem p:
                    yield return (p.Product.Name, p.Amount, p.Cost);
                    modifiers.AddRange(p.AssignedModifiers);
                    break;
                case CompoundItem c:
                    modifiers.AddRange(c.CommonModifiers);
                    foreach (var component in new[] { c.PrimaryComponent, c.SecondaryComponent }.Where(x => x != null))
                    {
                        yield return (component.Product.Name, c.SecondaryComponent != null ? c.Amount / 2 : c.Amount, component.Cost);
                        modifiers.AddRange(component.Modifiers);
                    }
                    break;
                case ServiceItem s:
                    yield return (s.Service.Name, 1, s.Cost);
                    break;
            }

            foreach (var m in modifiers.Where(m => !m.Deleted))
                yield return (m.Product.Name, m.Amount, m.Cost);
        }

        IReadOnlyList<ITable> IOrder.Tables => Tables;
        IReadOnlyList<IOrderRootItem> IOrder.Items => Items;
        IReadOnlyList<IPaymentItem> IOrder.Payments => Payments;
        IReadOnlyList<IDiscountItem> IOrder.AppliedDiscounts => AppliedDiscounts;
    }

    public sealed class DeliveryOrder : Order, IDeliveryOrder
    {
    }

    /// <summary>An order of an earlier shift, as the past-order screen shows it.</summary>
    public sealed class PastOrder
    {
        public Guid OrderId { get; set; }
        public int Number { get; set; }
    }

    public interface IDeletionMethod
    {
        string Name { get; }
    }

    public sealed class DeletionMethod : IDeletionMethod
    {
        public string Name { get; set; }
    }

    public sealed class ExternalDataItem
    {
        public ExternalDataItem(string value, bool isPublic)
        {
            Value = value;
            IsPublic = isPublic;
        }

        public string Value { get; }
        public bool IsPublic { get; }
    }
}

namespace Brarovo.Front.Api.Data.Common
{
    public interface ICafeSession
    {
        int Number { get; }
        DateTime OpenTime { get; }
        ICashRegisterInfo CashRegister { get; }
    }

    public sealed class CafeSession : ICafeSession
    {
        public int Number { get; set; }
        public DateTime OpenTime { get; set; }
        public ICashRegisterInfo CashRegister { get; set; }
    }
}

namespace Brarovo.Front.Api.Data.Print
{
    /// <summary>A document in the host's printing markup.</summary>
    public sealed class Document
    {
        public XElement Markup { get; set; }
    }

    public interface IPrinterQueueRef
    {
        string Name { get; }
    }

    public sealed class PrinterQueueRef : IPrinterQueueRef
    {
        public string Name { get; set; }
        /// <summary>A printer that is off answers false.</summary>
        public bool Available { get; set; } = true;
    }
}
