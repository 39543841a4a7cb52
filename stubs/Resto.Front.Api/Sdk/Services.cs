// STAND-IN for the POS front SDK (Resto.Front.Api): only what the plug-in calls, written from its callers.
// The services a host implements (operations, notifications, integration) and what a plug-in implements
// (IFrontPlugin, IPaymentProcessor).
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Search;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Editors;
using Resto.Front.Api.UI;

namespace Resto.Front.Api
{
    /// <summary>A plug-in: the front creates it by its public parameterless constructor and disposes it on unload.</summary>
    public interface IFrontPlugin : IDisposable
    {
    }

    /// <summary>Everything the plug-in asks of the front.</summary>
    public interface IOperationService
    {
        // Organization / terminal
        ITerminalsGroup GetHostTerminalsGroup();
        IDeliverySettings GetHostDeliverySettings();
        IReadOnlyList<IOrderType> GetOrderTypes();
        IOrderType GetOrderTypeById(Guid id);
        void AddErrorMessage(string message, string source);
        IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager viewManager, IReceiptPrinter printer)> callback);

        // Security
        ICredentials AuthenticateByPin(string pin);
        ICredentials GetCredentials();
        IReadOnlyList<IUser> GetUsers();

        // Payments and discounts
        void RegisterPaymentSystem(IPaymentProcessor paymentProcessor);
        IReadOnlyList<IPaymentType> GetPaymentTypes();
        IReadOnlyList<IPaymentType> GetActivePaymentTypes(IPaymentProcessor paymentProcessor);
        void ChangePaymentItemSum(decimal sum, decimal maxSum, decimal minSum, IPaymentItem paymentItem, IOrder order, ICredentials credentials);
        IReadOnlyList<IDiscountType> GetDiscountTypes();
        IDiscountType TryGetDiscountTypeById(Guid id);

        // Orders
        IOrder GetOrderById(Guid id);
        IReadOnlyList<IDeliveryOrder> GetDeliveryOrders(bool includeDeleted);
        IEditSession CreateEditSession();
        IEditSessionResult SubmitChanges(ICredentials credentials, IEditSession editSession);

        // Delivery reference data
        IReadOnlyList<IMarketingSource> GetMarketingSources();
        IMarketingSource GetMarketingSourceById(Guid id);
        IReadOnlyList<IRegion> GetRegions();
        IReadOnlyList<IStreet> SearchStreets(string text, SearchType searchType, StreetFields fields);
        IClient TryGetClientByPhone(ICredentials credentials, string phone);

        // Assortment
        IReadOnlyList<IProductGroup> GetProductGroups();
        IReadOnlyList<IProduct> GetActiveProducts();
        IProduct GetProductById(Guid id);
        IProduct TryGetProductById(Guid id);
        IProductGroup TryGetProductGroupById(Guid id);
        IProductSize TryGetProductSizeById(Guid id);
        IProductGroup TryGetParentByProduct(IProduct product);
        IReadOnlyList<IMenuSection> GetIncludedInMenuSectionsByProduct(IProduct product);
        byte[] TryGetProductMenuImage(IProduct product);
        IReadOnlyDictionary<IProduct, decimal> GetProductsRemainingAmounts();
        IReadOnlyList<ISimpleModifier> GetCommonSimpleModifiers(IProductTemplate template, IPriceCategory priceCategory);
        IReadOnlyList<ISimpleModifier> GetSplittableSimpleModifiers(IProductTemplate template, IPriceCategory priceCategory);
        IReadOnlyList<IGroupModifier> GetCommonGroupModifiers(IProductTemplate template, IPriceCategory priceCategory);
        IReadOnlyList<IGroupModifier> GetSplittableGroupModifiers(IProductTemplate template, IPriceCategory priceCategory);
    }

    /// <summary>The front's events, as observables.</summary>
    public interface INotificationService
    {
        IObservable<EntityChangedEventArgs<IOrder>> OrderChanged { get; }
        IObservable<EntityChangedEventArgs<IDeliveryOrder>> DeliveryOrderChanged { get; }
        IObservable<(IReceiptPrinter receiptPrinter, IViewManager viewManager)> CafeSessionOpening { get; }
        IObservable<(IReceiptPrinter receiptPrinter, IViewManager viewManager)> CafeSessionClosing { get; }
        /// <summary>Fires when stock changes; the plug-in re-reads GetProductsRemainingAmounts itself.</summary>
        IObservable<EventArgs> ProductsRemainingAmountsChanged { get; }
    }

    public interface IIntegrationService
    {
        /// <summary>A directory where the plug-in may keep its own files.</summary>
        string GetDataStorageDirectoryPath();
    }

    /// <summary>
    /// An external payment system registered with <see cref="IOperationService.RegisterPaymentSystem"/>.
    /// The front calls these while a payment of one of its payment types is collected, added, paid,
    /// cancelled or returned.
    /// </summary>
    public interface IPaymentProcessor : IDisposable
    {
        string PaymentSystemKey { get; }
        string PaymentSystemName { get; }

        void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);

        void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);

        bool OnPreliminaryPaymentEditing(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);

        void Pay(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);

        bool CanPaySilently(decimal sum, Guid? orderId, Guid paymentTypeId, IPaymentDataContext context);

        void PaySilently(decimal sum, Guid orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context);

        void PaySilently(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context);

        void EmergencyCancelPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);

        void EmergencyCancelPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context);

        void ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);

        void ReturnPaymentWithoutOrder(decimal sum, Guid paymentTypeId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager);

        void ReturnPaymentWithoutOrder(decimal sum, Guid? orderId, Guid paymentTypeId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager);
    }
}
