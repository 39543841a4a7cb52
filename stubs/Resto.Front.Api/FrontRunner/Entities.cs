// STAND-IN for the POS front (host), not the real program: the in-memory front's entities behind the
// SDK's read-only interfaces, and the stubs an edit session hands out. Plain classes: no getter throws,
// back-links are ids or [JsonIgnore], so the plug-in can serialize an order with Newtonsoft.
// Lists are replaced, never changed in place (copy on write under the store's lock), so a reader that
// holds an old list is never disturbed.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Editors.Stubs;

namespace FrontRunner
{
    // ----- organization, security, reference data -----

    public sealed class PriceCategory : IPriceCategory
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }

    public sealed class TerminalsGroup : ITerminalsGroup
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public IPriceCategory PriceCategory { get; set; }
    }

    public sealed class DeliverySettings : IDeliverySettings
    {
        public TimeSpan DefaultDeliveryDuration { get; set; }
    }

    public sealed class PointOfSale : IPointOfSale
    {
        public string Name { get; set; } = "Касса 1";
    }

    public sealed class OrderType : IOrderType
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public OrderServiceTypes OrderServiceType { get; set; }
    }

    public sealed class User : IUser
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        [JsonIgnore] public string Pin { get; set; }
        public override string ToString() => Name;
    }

    public sealed class Credentials : ICredentials
    {
        public Credentials(User user) { User = user; }
        public User User { get; }
    }

    public sealed class PaymentType : IPaymentType
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public bool CanBeExternalProcessed { get; set; }
        public bool IsHidden { get; set; }
        public bool IsEnabled { get; set; }
    }

    public sealed class DiscountType : IDiscountType
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public bool IsActive { get; set; }
        public decimal? Percent { get; set; }
        public decimal? Sum { get; set; }
    }

    public sealed class MarketingSource : IMarketingSource
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }

    public sealed class Region : IRegion
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }

    public sealed class Street : IStreet
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }

    public sealed class Client : IClient
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public IReadOnlyList<string> Phones { get; set; } = new List<string>();
        public string Comment { get; set; }
        public DateTime DateCreated { get; set; }
    }

    // ----- assortment -----

    public sealed class MenuSection : IMenuSection
    {
        public string Name { get; set; }
    }

    public sealed class ProductSize : IProductSize
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public decimal? Price { get; set; }
    }

    public sealed class ProductScale : IProductScale
    {
        public IReadOnlyList<ProductSize> Sizes { get; set; } = new List<ProductSize>();
        public IProductSize DefaultSize { get; set; }
    }

    public sealed class ProductTemplate : IProductTemplate
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        [JsonIgnore] public IReadOnlyList<ISimpleModifier> CommonSimpleModifiers { get; set; } = new List<ISimpleModifier>();
        [JsonIgnore] public IReadOnlyList<ISimpleModifier> SplittableSimpleModifiers { get; set; } = new List<ISimpleModifier>();
        [JsonIgnore] public IReadOnlyList<IGroupModifier> CommonGroupModifiers { get; set; } = new List<IGroupModifier>();
        [JsonIgnore] public IReadOnlyList<IGroupModifier> SplittableGroupModifiers { get; set; } = new List<IGroupModifier>();
    }

    public sealed class ProductGroup : IProductGroup
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public Guid? ParentId { get; set; }
        [JsonIgnore] public List<Product> Children { get; } = new List<Product>();

        public IReadOnlyList<IProduct> GetChildProducts() => Children.Cast<IProduct>().ToList();
        public override string ToString() => Name;
    }

    public sealed class Product : IProduct
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool IsActive { get; set; }
        public ProductType Type { get; set; }
        public decimal Price { get; set; }
        public IProductScale Scale { get; set; }
        public IProductTemplate Template { get; set; }
        public Guid? ParentId => Parent?.Id;

        [JsonIgnore] public ProductGroup Parent { get; set; }
        /// <summary>Null when the product is in no menu section.</summary>
        [JsonIgnore] public IReadOnlyList<IMenuSection> MenuSections { get; set; }
        [JsonIgnore] public IReadOnlyList<ISimpleModifier> SimpleModifiers { get; set; } = new List<ISimpleModifier>();
        [JsonIgnore] public IReadOnlyList<IGroupModifier> GroupModifiers { get; set; } = new List<IGroupModifier>();
        [JsonIgnore] public byte[] Image { get; set; }

        public IProductGroup TryGetParent() => Parent;
        public IReadOnlyList<IMenuSection> TryGetIncludedInMenuSections() => MenuSections;
        public IReadOnlyList<ISimpleModifier> GetSimpleModifiers(IPriceCategory priceCategory) => SimpleModifiers;
        public IReadOnlyList<IGroupModifier> GetGroupModifiers(IPriceCategory priceCategory) => GroupModifiers;
        public override string ToString() => Name;
    }

    public sealed class SimpleModifier : ISimpleModifier
    {
        public IProduct Product { get; set; }
        public int MinimumAmount { get; set; }
        public int MaximumAmount { get; set; }
    }

    public sealed class ChildModifier : IChildModifier
    {
        public IProduct Product { get; set; }
    }

    public sealed class GroupModifier : IGroupModifier
    {
        [JsonIgnore] public IProductGroup ProductGroup { get; set; }
        public Guid ProductGroupId => ProductGroup?.Id ?? Guid.Empty;
        public int MinimumAmount { get; set; }
        public int MaximumAmount { get; set; }
        public IReadOnlyList<IChildModifier> Items { get; set; } = new List<IChildModifier>();
    }

    // ----- orders -----

    public sealed class Guest
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }

    public sealed class ModifierItem
    {
        public Guid Id { get; set; }
        public Product Product { get; set; }
        public decimal Amount { get; set; }
        /// <summary>Null for a simple modifier.</summary>
        public Guid? GroupId { get; set; }
        public string GroupName { get; set; }
    }

    public abstract class OrderItem : IOrderItem
    {
        public Guid Id { get; set; }
        public Guid? GuestId { get; set; }
        public Product Product { get; set; }
        public ProductSize Size { get; set; }
        public decimal Amount { get; set; } = 1;
        public DateTime? CookingFinishTime { get; set; }
        public IReadOnlyList<ModifierItem> Modifiers { get; set; } = new List<ModifierItem>();

        public virtual decimal ItemPrice => Size?.Price ?? Product?.Price ?? 0m;

        public virtual decimal Sum =>
            Amount * ItemPrice + Modifiers.Sum(m => m.Amount * (m.Product?.Price ?? 0m));
    }

    public sealed class OrderProductItem : OrderItem, IOrderProductItem
    {
        /// <summary>Set when the item was added with an explicit price (a gift at 0, for example).</summary>
        public decimal? Price { get; set; }
        public override decimal ItemPrice => Price ?? base.ItemPrice;
    }

    public sealed class CompoundComponent
    {
        public Guid Id { get; set; }
        public Product Product { get; set; }
        public IReadOnlyList<ModifierItem> Modifiers { get; set; } = new List<ModifierItem>();
    }

    public sealed class OrderCompoundItem : OrderItem
    {
        public CompoundComponent PrimaryComponent { get; set; }

        public override decimal Sum =>
            base.Sum + (PrimaryComponent?.Modifiers.Sum(m => m.Amount * (m.Product?.Price ?? 0m)) ?? 0m);
    }

    public sealed class ComboItem
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public int Amount { get; set; }
        public decimal Price { get; set; }
        public Guid SourceActionId { get; set; }
        public Guid ProgramId { get; set; }
        /// <summary>Combo group id → order item id.</summary>
        public IReadOnlyDictionary<Guid, Guid> Items { get; set; } = new Dictionary<Guid, Guid>();
    }

    public sealed class DiscountItem : IDiscountItem
    {
        public IDiscountType DiscountType { get; set; }
        /// <summary>A sum discount (flexible or fixed); null for a percent discount.</summary>
        public decimal? Sum { get; set; }
        public decimal? Percent { get; set; }
    }

    public sealed class PaymentItem : IPaymentItem
    {
        public Guid Id { get; set; }
        public PaymentType PaymentType { get; set; }
        public decimal Sum { get; set; }
        public bool IsProcessed { get; set; }
        public bool IsExternal { get; set; }
        public Guid? TransactionId { get; set; }
        /// <summary>The payment system's data for this payment, from CollectData to ReturnPayment.</summary>
        [JsonIgnore] public IPaymentDataContext Context { get; set; }
        [JsonIgnore] public object AdditionalData { get; set; }
        [JsonIgnore] public object ProcessedData { get; set; }
    }

    public sealed class PaymentDataContext : IPaymentDataContext
    {
        public object CustomData { get; set; }
        public object RollbackData { get; set; }
    }

    public class Order : IOrder
    {
        public Guid Id { get; set; }
        public int Number { get; set; }
        public OrderStatus Status { get; set; }
        /// <summary>Seeded sum before discounts; null: the items' sum.</summary>
        public decimal? SeedSum { get; set; }
        public IReadOnlyList<Guest> Guests { get; set; } = new List<Guest>();
        public IReadOnlyList<IOrderItem> Items { get; set; } = new List<IOrderItem>();
        public IReadOnlyList<ComboItem> Combos { get; set; } = new List<ComboItem>();
        public IReadOnlyList<IDiscountItem> Discounts { get; set; } = new List<IDiscountItem>();
        public IReadOnlyList<PaymentItem> Payments { get; set; } = new List<PaymentItem>();

        public decimal FullSum => SeedSum ?? Items.OfType<OrderItem>().Sum(i => i.Sum);

        public decimal DiscountSum => Math.Min(FullSum, Discounts.OfType<DiscountItem>()
            .Sum(d => d.Percent.HasValue ? Math.Round(FullSum * d.Percent.Value / 100m, 2) : d.Sum ?? 0m));

        public decimal ResultSum => FullSum - DiscountSum;

        public decimal PaidSum => Payments.Sum(p => p.Sum);
    }

    public sealed class DeliveryAddress
    {
        public Guid StreetId { get; set; }
        public string StreetName { get; set; }
        public Guid RegionId { get; set; }
        public string House { get; set; }
        public string Building { get; set; }
        public string Flat { get; set; }
        public string Floor { get; set; }
        public string Entrance { get; set; }

        public override string ToString()
        {
            var parts = new List<string> { StreetName ?? StreetId.ToString(), "д. " + House };
            if (!string.IsNullOrEmpty(Building)) parts.Add("корп. " + Building);
            if (!string.IsNullOrEmpty(Entrance)) parts.Add("под. " + Entrance);
            if (!string.IsNullOrEmpty(Floor)) parts.Add("эт. " + Floor);
            if (!string.IsNullOrEmpty(Flat)) parts.Add("кв. " + Flat);
            return string.Join(", ", parts);
        }
    }

    public sealed class DeliveryOrder : Order, IDeliveryOrder
    {
        public int DeliveryId { get; set; }
        public DeliveryStatus DeliveryStatus { get; set; }
        public string Comment { get; set; }
        public DateTime CreateTime { get; set; }
        public IMarketingSource MarketingSource { get; set; }
        public string CustomApiData { get; set; }
        public OrderType OrderType { get; set; }
        public Client Client { get; set; }
        public string Phone { get; set; }
        /// <summary>Null for a pickup order.</summary>
        public DeliveryAddress Address { get; set; }
        public DateTime ExpectedDeliverTime { get; set; }
        public TimeSpan ExpectedDeliveryDuration { get; set; }
        public string UserName { get; set; }
    }

    // ----- edit-session stubs -----

    public abstract class Stub : IEntityStub
    {
        protected Stub(Guid id) { Id = id; }
        public Guid Id { get; }
        public override string ToString() => GetType().Name + " " + Id;
    }

    public sealed class ClientStub : Stub, IClientStub { public ClientStub(Guid id) : base(id) { } }
    public sealed class DeliveryOrderStub : Stub, INewDeliveryOrderStub { public DeliveryOrderStub(Guid id) : base(id) { } }
    public sealed class GuestStub : Stub, INewOrderGuestItemStub { public GuestStub(Guid id) : base(id) { } }
    public sealed class ProductItemStub : Stub, INewOrderProductItemStub { public ProductItemStub(Guid id) : base(id) { } }
    public sealed class CompoundItemStub : Stub, INewOrderCompoundItemStub { public CompoundItemStub(Guid id) : base(id) { } }
    public sealed class ComponentStub : Stub, INewOrderCompoundItemComponentStub { public ComponentStub(Guid id) : base(id) { } }
}
