// STAND-IN for the POS front SDK (Resto.Front.Api): only what the plug-in calls, written from its callers.
// The edit session (changes recorded, then applied by IOperationService.SubmitChanges) and its stubs.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Editors.Stubs;

namespace Resto.Front.Api.Editors.Stubs
{
    /// <summary>Something created or addressed inside an edit session; the Id lets a host map it.</summary>
    public interface IEntityStub
    {
        Guid Id { get; }
    }

    /// <summary>A stub that becomes an entity of type <typeparamref name="TEntity"/> once submitted.</summary>
    public interface INewEntityStub<out TEntity> : IEntityStub
    {
    }

    public interface IClientStub : IEntityStub
    {
    }

    public interface INewOrderStub : IEntityStub
    {
    }

    public interface INewDeliveryOrderStub : INewOrderStub, INewEntityStub<IDeliveryOrder>
    {
    }

    public interface INewOrderGuestItemStub : IEntityStub
    {
    }

    /// <summary>An order item that is cooked: a product item or a compound item.</summary>
    public interface IOrderCookingItemStub : IEntityStub
    {
    }

    public interface IOrderProductItemStub : IOrderCookingItemStub
    {
    }

    public interface INewOrderProductItemStub : IOrderProductItemStub
    {
    }

    public interface INewOrderCompoundItemStub : IOrderCookingItemStub
    {
    }

    public interface INewOrderCompoundItemComponentStub : IEntityStub
    {
    }
}

namespace Resto.Front.Api.Editors
{
    /// <summary>
    /// Records changes; nothing happens until the session is passed to IOperationService.SubmitChanges.
    /// </summary>
    public interface IEditSession
    {
        // Reference data
        void CreateStreet(string name);
        IClientStub CreateClient(Guid id, string name, IEnumerable<PhoneDto> phones, string comment, DateTime dateCreated);

        // Delivery orders
        /// <param name="number">Null lets the front number the order.</param>
        /// <param name="address">Null for a pickup order.</param>
        INewDeliveryOrderStub CreateDeliveryOrder(int? number, DateTime createTime, string phone, AddressDto address, DateTime expectedDeliverTime, IOrderType orderType, IClientStub client, IUser user, TimeSpan expectedDeliveryDuration);
        void ChangeDeliveryComment(string comment, INewDeliveryOrderStub deliveryOrder);
        void ChangeDeliveryCustomApiData(string customApiData, INewDeliveryOrderStub deliveryOrder);
        void ChangeDeliveryMarketingSource(INewDeliveryOrderStub deliveryOrder, IMarketingSource marketingSource);
        void ChangeDeliveryExpectedDeliverTime(DateTime expectedDeliverTime, INewDeliveryOrderStub deliveryOrder);

        // Order content
        INewOrderGuestItemStub AddOrderGuest(string name, INewOrderStub order);
        /// <param name="size">Null when the product has no size.</param>
        /// <param name="price">Null takes the menu price.</param>
        INewOrderProductItemStub AddOrderProductItem(decimal amount, IProduct product, INewOrderStub order, INewOrderGuestItemStub guest, IProductSize size, decimal? price = null);
        INewOrderCompoundItemStub AddOrderCompoundItem(IProduct product, INewOrderStub order, INewOrderGuestItemStub guest, IProductSize size);
        INewOrderCompoundItemComponentStub AddPrimaryComponent(IProduct product, INewOrderStub order, INewOrderCompoundItemStub compoundItem);
        void ChangeOrderCookingItemAmount(decimal amount, IOrderCookingItemStub item, INewOrderStub order);
        /// <param name="group">The modifier's group for a group modifier, null for a simple one.</param>
        void AddOrderModifierItem(decimal amount, IProduct modifier, IProductGroup group, INewOrderStub order, IOrderCookingItemStub item);
        void AddOrderModifierItem(decimal amount, IProduct modifier, IProductGroup group, INewOrderStub order, INewOrderCompoundItemComponentStub component);
        void AddOrderCombo(Guid id, string name, int amount, decimal price, Guid sourceActionId, Guid programId, IReadOnlyDictionary<Guid, IOrderCookingItemStub> items, INewOrderStub order, INewOrderGuestItemStub guest);

        // Payments and discounts
        void AddExternalPaymentItem(decimal sum, bool isProcessed, object paymentAdditionalData, object processedPaymentData, IPaymentType paymentType, INewOrderStub order);
        void AddFlexibleSumDiscount(decimal sum, IDiscountType discountType, INewOrderStub order);
        void AddDiscount(IDiscountType discountType, IOrder order);
    }

    /// <summary>What SubmitChanges created: each new stub maps to its entity.</summary>
    public interface IEditSessionResult
    {
        TEntity Get<TEntity>(INewEntityStub<TEntity> stub);
    }
}
