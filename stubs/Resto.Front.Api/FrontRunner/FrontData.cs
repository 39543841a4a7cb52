// STAND-IN for the POS front (host), not the real program: the plain classes of the front data file
// (front-data.json) that seeds the in-memory front. Read with Newtonsoft; names match case-insensitively.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Orders;

namespace FrontRunner
{
    public sealed class FrontData
    {
        public TerminalGroupData TerminalGroup { get; set; }
        public int DeliveryDurationMinutes { get; set; } = 60;
        public List<NamedData> MarketingSources { get; set; } = new List<NamedData>();
        public List<PaymentTypeData> PaymentTypes { get; set; } = new List<PaymentTypeData>();
        public List<DiscountTypeData> DiscountTypes { get; set; } = new List<DiscountTypeData>();
        public List<OrderTypeData> OrderTypes { get; set; } = new List<OrderTypeData>();
        public List<UserData> Users { get; set; } = new List<UserData>();
        public List<NamedData> Regions { get; set; } = new List<NamedData>();
        public List<NamedData> Streets { get; set; } = new List<NamedData>();
        public List<ClientData> Clients { get; set; } = new List<ClientData>();
        public List<GroupData> ProductGroups { get; set; } = new List<GroupData>();
        public List<TemplateData> Templates { get; set; } = new List<TemplateData>();
        public List<ProductData> Products { get; set; } = new List<ProductData>();
        public List<OrderData> Orders { get; set; } = new List<OrderData>();
        public List<OrderData> DeliveryOrders { get; set; } = new List<OrderData>();
        public List<RemainingAmountData> RemainingAmounts { get; set; } = new List<RemainingAmountData>();
    }

    public class NamedData
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }

    public sealed class TerminalGroupData : NamedData
    {
        public NamedData PriceCategory { get; set; }
    }

    public sealed class PaymentTypeData : NamedData
    {
        public bool CanBeExternalProcessed { get; set; }
        public bool IsHidden { get; set; }
        public bool IsEnabled { get; set; } = true;
    }

    public sealed class DiscountTypeData : NamedData
    {
        public bool IsActive { get; set; } = true;
        /// <summary>Percent of the order sum; null for a sum discount.</summary>
        public decimal? Percent { get; set; }
        /// <summary>Fixed sum when added with AddDiscount; AddFlexibleSumDiscount gives its own sum.</summary>
        public decimal? Sum { get; set; }
    }

    public sealed class OrderTypeData : NamedData
    {
        public OrderServiceTypes ServiceType { get; set; }
    }

    public sealed class UserData : NamedData
    {
        public string Pin { get; set; }
    }

    public sealed class ClientData : NamedData
    {
        public List<string> Phones { get; set; } = new List<string>();
    }

    public sealed class GroupData : NamedData
    {
        public Guid? ParentId { get; set; }
    }

    public sealed class SimpleModifierData
    {
        public Guid ProductId { get; set; }
        public int Min { get; set; }
        public int Max { get; set; } = 1;
    }

    public sealed class GroupModifierData
    {
        public Guid GroupId { get; set; }
        public int Min { get; set; }
        public int Max { get; set; } = 1;
        /// <summary>Product ids of the group's items; empty takes every product of the group.</summary>
        public List<Guid> Items { get; set; } = new List<Guid>();
    }

    public sealed class TemplateData : NamedData
    {
        public List<SimpleModifierData> CommonSimpleModifiers { get; set; } = new List<SimpleModifierData>();
        public List<SimpleModifierData> SplittableSimpleModifiers { get; set; } = new List<SimpleModifierData>();
        public List<GroupModifierData> CommonGroupModifiers { get; set; } = new List<GroupModifierData>();
        public List<GroupModifierData> SplittableGroupModifiers { get; set; } = new List<GroupModifierData>();
    }

    public sealed class SizeData : NamedData
    {
        public decimal? Price { get; set; }
    }

    public sealed class ScaleData
    {
        public List<SizeData> Sizes { get; set; } = new List<SizeData>();
        public Guid? DefaultSizeId { get; set; }
    }

    public sealed class ProductData : NamedData
    {
        public string Description { get; set; }
        public ProductType Type { get; set; }
        public decimal Price { get; set; }
        public Guid? GroupId { get; set; }
        public bool IsActive { get; set; } = true;
        /// <summary>Names of the menu sections; null or empty: in no menu section.</summary>
        public List<string> MenuSections { get; set; }
        public ScaleData Scale { get; set; }
        public Guid? TemplateId { get; set; }
        public List<SimpleModifierData> SimpleModifiers { get; set; } = new List<SimpleModifierData>();
        public List<GroupModifierData> GroupModifiers { get; set; } = new List<GroupModifierData>();
        /// <summary>Menu image, base64.</summary>
        public string Image { get; set; }
    }

    public sealed class OrderItemData
    {
        public Guid ProductId { get; set; }
        public decimal Amount { get; set; } = 1;
        public decimal? Price { get; set; }
        public Guid? SizeId { get; set; }
        public bool Cooked { get; set; }
    }

    public sealed class AddressData
    {
        public Guid StreetId { get; set; }
        public Guid RegionId { get; set; }
        public string House { get; set; }
        public string Flat { get; set; }
    }

    public sealed class PaymentData
    {
        public Guid PaymentTypeId { get; set; }
        public decimal Sum { get; set; }
        public bool IsProcessed { get; set; }
    }

    /// <summary>An open order, or a delivery order when DeliveryId is set.</summary>
    public sealed class OrderData
    {
        public Guid Id { get; set; }
        public int Number { get; set; }
        public OrderStatus Status { get; set; }
        /// <summary>The order's sum before discounts; null: the items' sum.</summary>
        public decimal? Sum { get; set; }
        public List<OrderItemData> Items { get; set; } = new List<OrderItemData>();
        public List<Guid> Discounts { get; set; } = new List<Guid>();
        public List<PaymentData> Payments { get; set; } = new List<PaymentData>();

        // Delivery part
        public int? DeliveryId { get; set; }
        public DeliveryStatus DeliveryStatus { get; set; }
        public string Comment { get; set; }
        /// <summary>CreateTime = now minus this many minutes.</summary>
        public int CreatedMinutesAgo { get; set; }
        /// <summary>ExpectedDeliverTime = now plus this many minutes.</summary>
        public int ExpectedInMinutes { get; set; } = 60;
        public Guid? MarketingSourceId { get; set; }
        public string CustomApiData { get; set; }
        public Guid? OrderTypeId { get; set; }
        public Guid? ClientId { get; set; }
        public string Phone { get; set; }
        public AddressData Address { get; set; }
    }

    public sealed class RemainingAmountData
    {
        public Guid ProductId { get; set; }
        public decimal Amount { get; set; }
    }
}
