// STAND-IN for the POS front SDK (Resto.Front.Api): only what the plug-in calls, written from its callers.
// Entities (read-only interfaces), plain DTOs and enums of the front's data namespaces.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Editors.Stubs;

namespace Resto.Front.Api.Data.Common
{
    public enum EntityEventType
    {
        Created,
        Updated,
        Removed
    }

    public sealed class EntityChangedEventArgs<TEntity> : EventArgs
    {
        public EntityChangedEventArgs(EntityEventType eventType, TEntity entity)
        {
            EventType = eventType;
            Entity = entity;
        }

        public EntityEventType EventType { get; }
        public TEntity Entity { get; }
    }
}

namespace Resto.Front.Api.Data.Security
{
    /// <summary>Proof of an authenticated user, handed back to the front on changes.</summary>
    public interface ICredentials
    {
    }

    public interface IUser
    {
    }
}

namespace Resto.Front.Api.Data.Organization
{
    public interface ITerminalsGroup
    {
        Guid Id { get; }
        string Name { get; }
        IPriceCategory PriceCategory { get; }
    }

    public interface IOrderType
    {
        Guid Id { get; }
        string Name { get; }
        OrderServiceTypes OrderServiceType { get; }
    }

    public interface IDeliverySettings
    {
        TimeSpan DefaultDeliveryDuration { get; }
    }

    public interface IPointOfSale
    {
    }
}

namespace Resto.Front.Api.Data.Orders
{
    /// <summary>Order of the values is the order's life: the code compares statuses.</summary>
    public enum OrderStatus
    {
        New,
        Bill,
        Closed,
        Deleted
    }

    /// <summary>
    /// Order of the values is a delivery's progress: the plug-in reports a change only when the new
    /// status is greater than the old one, and takes "unclosed" as less than Closed (Cancelled is last).
    /// </summary>
    public enum DeliveryStatus
    {
        Unconfirmed,
        New,
        Waiting,
        Cooking,
        Shipped,
        Delivered,
        Closed,
        Cancelled
    }

    public enum OrderServiceTypes
    {
        Common,
        DeliveryByCourier,
        DeliveryByClient
    }

    public interface IPriceCategory
    {
    }

    public interface IDiscountType
    {
        Guid Id { get; }
        string Name { get; }
        bool IsActive { get; }
    }

    public interface IDiscountItem
    {
        IDiscountType DiscountType { get; }
    }

    public interface IOrderItem
    {
    }

    public interface IOrderProductItem : IOrderItem
    {
        /// <summary>Null while the item is not cooked.</summary>
        DateTime? CookingFinishTime { get; }
    }

    public interface IOrder
    {
        Guid Id { get; }
        OrderStatus Status { get; }
        decimal ResultSum { get; }
        IReadOnlyList<IDiscountItem> Discounts { get; }
        IReadOnlyList<IOrderItem> Items { get; }
    }

    public interface IDeliveryOrder : IOrder
    {
        int DeliveryId { get; }
        DeliveryStatus DeliveryStatus { get; }
        string Comment { get; }
        DateTime CreateTime { get; }
        IMarketingSource MarketingSource { get; }
        /// <summary>Free text an integration stores on the delivery (here: the service's order id).</summary>
        string CustomApiData { get; }
    }
}

namespace Resto.Front.Api.Data.Payments
{
    public interface IPaymentType
    {
        Guid Id { get; }
        string Name { get; }
        bool CanBeExternalProcessed { get; }
        bool IsHidden { get; }
        bool IsEnabled { get; }
    }

    public interface IPaymentItem
    {
    }

    /// <summary>
    /// Data a payment system keeps with one payment between its calls: custom data (from collecting to
    /// paying) and rollback data (from paying to returning). The plug-in reads and writes them with the
    /// typed GetCustomData/SetCustomData/GetRollbackData/SetRollbackData in Resto.Front.Api.Extensions.
    /// </summary>
    public interface IPaymentDataContext
    {
        object CustomData { get; set; }
        object RollbackData { get; set; }
    }
}

namespace Resto.Front.Api.Data.Brd
{
    public interface IMarketingSource
    {
        Guid Id { get; }
        string Name { get; }
    }

    public interface IRegion
    {
        Guid Id { get; }
    }

    public interface IStreet
    {
        Guid Id { get; }
        string Name { get; }
    }

    /// <summary>An existing client; usable wherever a client stub is expected.</summary>
    public interface IClient : IClientStub
    {
    }

    public class AddressDto
    {
        public Guid StreetId { get; set; }
        public Guid RegionId { get; set; }
        public string House { get; set; }
        public string Building { get; set; }
        public string Flat { get; set; }
        public string Floor { get; set; }
        public string Entrance { get; set; }
    }

    public class PhoneDto
    {
        public string PhoneValue { get; set; }
        public bool IsMain { get; set; }
    }
}

namespace Resto.Front.Api.Data.Search
{
    public enum SearchType
    {
        Words
    }

    public enum StreetFields
    {
        Name
    }
}

namespace Resto.Front.Api.Data.Assortment
{
    /// <summary>
    /// Order matters: the menu upload keeps types before SERVICE and then drops PREPARED; the menu gate
    /// counts types before Weighed.
    /// </summary>
    public enum ProductType
    {
        Dish,
        Goods,
        PREPARED,
        Weighed,
        SERVICE,
        Modifier
    }

    public interface IMenuSection
    {
    }

    public interface IProductSize
    {
        Guid Id { get; }
    }

    public interface IProductScale
    {
        IProductSize DefaultSize { get; }
    }

    public interface IProductTemplate
    {
        string Name { get; }
    }

    public interface IProductGroup
    {
        Guid Id { get; }
        string Name { get; }
        IReadOnlyList<IProduct> GetChildProducts();
    }

    public interface IProduct
    {
        Guid Id { get; }
        string Name { get; }
        string Description { get; }
        bool IsActive { get; }
        ProductType Type { get; }
        decimal Price { get; }
        /// <summary>Null when the product has no scale (no sizes).</summary>
        IProductScale Scale { get; }
        /// <summary>Null for a simple product; set for a compound (template) product.</summary>
        IProductTemplate Template { get; }
        IProductGroup TryGetParent();
        /// <summary>Null when the product is in no menu section.</summary>
        IReadOnlyList<IMenuSection> TryGetIncludedInMenuSections();
        IReadOnlyList<ISimpleModifier> GetSimpleModifiers(IPriceCategory priceCategory);
        IReadOnlyList<IGroupModifier> GetGroupModifiers(IPriceCategory priceCategory);
    }

    public interface ISimpleModifier
    {
        IProduct Product { get; }
        int MinimumAmount { get; }
        int MaximumAmount { get; }
    }

    public interface IChildModifier
    {
        IProduct Product { get; }
    }

    public interface IGroupModifier
    {
        IProductGroup ProductGroup { get; }
        int MinimumAmount { get; }
        int MaximumAmount { get; }
        IReadOnlyList<IChildModifier> Items { get; }
    }
}
