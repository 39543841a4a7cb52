// STAND-IN for the POS front (host), not the real program: the front's services as the plug-in sees
// them (IOperationService, INotificationService, IIntegrationService), all answering from and acting
// on the one in-memory FrontStore.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Security.Authentication;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Search;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;

namespace FrontRunner
{
    /// <summary>A plug-in menu button: its caption and the callback the front invokes.</summary>
    public sealed class MenuButton
    {
        public MenuButton(string caption, Action<(IViewManager viewManager, IReceiptPrinter printer)> callback)
        {
            Caption = caption;
            Callback = callback;
        }

        public string Caption { get; }
        public Action<(IViewManager viewManager, IReceiptPrinter printer)> Callback { get; }
    }

    public sealed class FrontNotifications : INotificationService, IDisposable
    {
        private readonly object _raiseLock = new object();
        private readonly Subject<EntityChangedEventArgs<IOrder>> _orderChanged = new Subject<EntityChangedEventArgs<IOrder>>();
        private readonly Subject<EntityChangedEventArgs<IDeliveryOrder>> _deliveryOrderChanged = new Subject<EntityChangedEventArgs<IDeliveryOrder>>();
        private readonly Subject<(IReceiptPrinter, IViewManager)> _sessionOpening = new Subject<(IReceiptPrinter, IViewManager)>();
        private readonly Subject<(IReceiptPrinter, IViewManager)> _sessionClosing = new Subject<(IReceiptPrinter, IViewManager)>();
        private readonly Subject<EventArgs> _remainingChanged = new Subject<EventArgs>();

        public IObservable<EntityChangedEventArgs<IOrder>> OrderChanged => _orderChanged;
        public IObservable<EntityChangedEventArgs<IDeliveryOrder>> DeliveryOrderChanged => _deliveryOrderChanged;
        public IObservable<(IReceiptPrinter receiptPrinter, IViewManager viewManager)> CafeSessionOpening => _sessionOpening;
        public IObservable<(IReceiptPrinter receiptPrinter, IViewManager viewManager)> CafeSessionClosing => _sessionClosing;
        public IObservable<EventArgs> ProductsRemainingAmountsChanged => _remainingChanged;

        // Rx subjects want one OnNext at a time; the front raises from the runner and from submits.
        public void RaiseOrderChanged(EntityEventType type, IOrder order)
        {
            lock (_raiseLock) _orderChanged.OnNext(new EntityChangedEventArgs<IOrder>(type, order));
        }

        public void RaiseDeliveryOrderChanged(EntityEventType type, IDeliveryOrder order)
        {
            lock (_raiseLock) _deliveryOrderChanged.OnNext(new EntityChangedEventArgs<IDeliveryOrder>(type, order));
        }

        public void RaiseCafeSessionOpening(IReceiptPrinter printer, IViewManager viewManager)
        {
            lock (_raiseLock) _sessionOpening.OnNext((printer, viewManager));
        }

        public void RaiseCafeSessionClosing(IReceiptPrinter printer, IViewManager viewManager)
        {
            lock (_raiseLock) _sessionClosing.OnNext((printer, viewManager));
        }

        public void RaiseProductsRemainingAmountsChanged()
        {
            lock (_raiseLock) _remainingChanged.OnNext(EventArgs.Empty);
        }

        /// <summary>True while anyone listens to the front's events (for tests).</summary>
        public bool HasObservers =>
            _orderChanged.HasObservers || _deliveryOrderChanged.HasObservers || _sessionOpening.HasObservers
            || _sessionClosing.HasObservers || _remainingChanged.HasObservers;

        public void Dispose()
        {
            _orderChanged.Dispose();
            _deliveryOrderChanged.Dispose();
            _sessionOpening.Dispose();
            _sessionClosing.Dispose();
            _remainingChanged.Dispose();
        }
    }

    public sealed class FrontIntegration : IIntegrationService
    {
        private readonly string _storageDir;

        public FrontIntegration(string storageDir)
        {
            _storageDir = storageDir;
        }

        public string GetDataStorageDirectoryPath()
        {
            Directory.CreateDirectory(_storageDir);
            return _storageDir;
        }
    }

    public sealed class FrontOperations : IOperationService
    {
        private readonly FrontStore _store;
        private readonly FrontNotifications _notifications;
        private readonly TextWriter _output;
        private readonly object _lock = new object();
        private readonly List<IPaymentProcessor> _processors = new List<IPaymentProcessor>();
        private readonly List<MenuButton> _buttons = new List<MenuButton>();
        private readonly List<string> _errorMessages = new List<string>();

        public FrontOperations(FrontStore store, FrontNotifications notifications, TextWriter output)
        {
            _store = store;
            _notifications = notifications;
            _output = output;
        }

        public IReadOnlyList<IPaymentProcessor> PaymentProcessors { get { lock (_lock) return _processors.ToList(); } }
        public IReadOnlyList<MenuButton> Buttons { get { lock (_lock) return _buttons.ToList(); } }
        public IReadOnlyList<string> ErrorMessages { get { lock (_lock) return _errorMessages.ToList(); } }

        /// <summary>The registered processor whose payment types include this one, or null.</summary>
        public IPaymentProcessor ProcessorFor(IPaymentType paymentType) =>
            PaymentProcessors.FirstOrDefault(p => GetActivePaymentTypes(p).Any(t => t.Id == paymentType.Id));

        // ----- organization / terminal -----

        public ITerminalsGroup GetHostTerminalsGroup() => _store.TerminalGroup;

        public IDeliverySettings GetHostDeliverySettings() => _store.DeliverySettings;

        public IReadOnlyList<IOrderType> GetOrderTypes() => _store.OrderTypes;

        public IOrderType GetOrderTypeById(Guid id) =>
            _store.OrderTypes.FirstOrDefault(t => t.Id == id) ?? throw new InvalidOperationException($"Order type {id} not found.");

        public void AddErrorMessage(string message, string source)
        {
            var line = $"ERROR MESSAGE [{source}]: {message}";
            lock (_lock) _errorMessages.Add(line);
            _output.WriteLine(line);
            _output.Flush();
        }

        public IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager viewManager, IReceiptPrinter printer)> callback)
        {
            if (callback == null) throw new ArgumentNullException(nameof(callback));
            var button = new MenuButton(caption, callback);
            lock (_lock) _buttons.Add(button);
            return Disposable.Create(() => { lock (_lock) _buttons.Remove(button); });
        }

        // ----- security -----

        public ICredentials AuthenticateByPin(string pin)
        {
            var user = _store.Users.FirstOrDefault(u => u.Pin == pin)
                       ?? throw new AuthenticationException("Wrong PIN.");
            return new Credentials(user);
        }

        public ICredentials GetCredentials() => new Credentials(_store.CurrentUser);

        public IReadOnlyList<IUser> GetUsers() => _store.Users;

        // ----- payments and discounts -----

        public void RegisterPaymentSystem(IPaymentProcessor paymentProcessor)
        {
            if (paymentProcessor == null) throw new ArgumentNullException(nameof(paymentProcessor));
            lock (_lock)
            {
                if (_processors.Any(p => p.PaymentSystemKey == paymentProcessor.PaymentSystemKey))
                    throw new PaymentSystemRegistrationException($"Payment system '{paymentProcessor.PaymentSystemKey}' is already registered.");
                _processors.Add(paymentProcessor);
            }
        }

        /// <summary>The payment types set up for a payment system: here those named after "Ralbelix".</summary>
        public IReadOnlyList<IPaymentType> GetActivePaymentTypes(IPaymentProcessor paymentProcessor)
        {
            lock (_lock)
                if (paymentProcessor == null || !_processors.Contains(paymentProcessor))
                    return new List<IPaymentType>();
            // Any registered processor gets this same name-matched list, whichever one asks, so
            // ProcessorFor returns the first registered processor for every such type; the front
            // instead gives each payment system only the payment types set up for it.
            return _store.PaymentTypes
                .Where(t => t.IsEnabled && t.Name.IndexOf("Ralbelix", StringComparison.OrdinalIgnoreCase) >= 0)
                .ToList();
        }

        public IReadOnlyList<IPaymentType> GetPaymentTypes() => _store.PaymentTypes;

        public void ChangePaymentItemSum(decimal sum, decimal maxSum, decimal minSum, IPaymentItem paymentItem, IOrder order, ICredentials credentials)
        {
            CheckCredentials(credentials);
            Order stored;
            lock (_store.SyncRoot)
            {
                stored = _store.OrderList.FirstOrDefault(o => o.Id == order?.Id) ?? throw new InvalidOperationException($"Order {order?.Id} not found.");
                var item = stored.Payments.FirstOrDefault(p => ReferenceEquals(p, paymentItem))
                           ?? throw new InvalidOperationException("The payment item is not in the order.");
                item.Sum = sum;
            }
            RaiseOrderUpdated(stored);
        }

        public IReadOnlyList<IDiscountType> GetDiscountTypes() => _store.DiscountTypes;

        public IDiscountType TryGetDiscountTypeById(Guid id) => _store.DiscountTypes.FirstOrDefault(t => t.Id == id);

        // ----- orders -----

        public IOrder GetOrderById(Guid id) => _store.FindOrder(id) ?? throw new InvalidOperationException($"Order {id} not found.");

        public IReadOnlyList<IDeliveryOrder> GetDeliveryOrders(bool includeDeleted) =>
            _store.DeliveryOrders.Where(d => includeDeleted || d.Status != OrderStatus.Deleted).ToList();

        public IEditSession CreateEditSession() => new EditSession();

        public IEditSessionResult SubmitChanges(ICredentials credentials, IEditSession editSession)
        {
            CheckCredentials(credentials);
            if (!(editSession is EditSession session))
                throw new ArgumentException("Not an edit session of this front.", nameof(editSession));

            var applied = session.Apply(_store, (credentials as Credentials)?.User);

            foreach (var created in applied.CreatedOrders)
            {
                _notifications.RaiseOrderChanged(EntityEventType.Created, created);
                if (created is DeliveryOrder delivery)
                    _notifications.RaiseDeliveryOrderChanged(EntityEventType.Created, delivery);
            }
            foreach (var changed in applied.ChangedOrders)
                RaiseOrderUpdated(changed);

            return applied;
        }

        internal void RaiseOrderUpdated(Order order)
        {
            _notifications.RaiseOrderChanged(EntityEventType.Updated, order);
            if (order is DeliveryOrder delivery)
                _notifications.RaiseDeliveryOrderChanged(EntityEventType.Updated, delivery);
        }

        private static void CheckCredentials(ICredentials credentials)
        {
            if (!(credentials is Credentials c) || c.User == null)
                throw new AuthenticationException("No valid credentials.");
        }

        // ----- delivery reference data -----

        public IReadOnlyList<IMarketingSource> GetMarketingSources() => _store.MarketingSources;

        public IMarketingSource GetMarketingSourceById(Guid id) =>
            _store.MarketingSources.FirstOrDefault(m => m.Id == id) ?? throw new InvalidOperationException($"Marketing source {id} not found.");

        public IReadOnlyList<IRegion> GetRegions() => _store.Regions;

        /// <summary>Words search: a street matches when its name contains every word of the text (case-insensitive).</summary>
        public IReadOnlyList<IStreet> SearchStreets(string text, SearchType searchType, StreetFields fields)
        {
            // searchType and fields are ignored in this stub: every search splits the text into
            // words and matches them only against the street name, whereas the front applies the
            // chosen search type to the chosen street fields.
            var words = (text ?? string.Empty).Split(new[] { ' ', ',', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return new List<IStreet>();
            return _store.Streets
                .Where(s => words.All(w => (s.Name ?? string.Empty).IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0))
                .ToList();
        }

        public IClient TryGetClientByPhone(ICredentials credentials, string phone)
        {
            CheckCredentials(credentials);
            var digits = Digits(phone);
            if (digits.Length == 0)
                return null;
            return _store.Clients.FirstOrDefault(c => c.Phones.Any(p => Digits(p) == digits));
        }

        private static string Digits(string phone) => new string((phone ?? string.Empty).Where(char.IsDigit).ToArray());

        // ----- assortment -----

        public IReadOnlyList<IProductGroup> GetProductGroups() => _store.ProductGroups;

        public IReadOnlyList<IProduct> GetActiveProducts() => _store.Products.Where(p => p.IsActive).ToList();

        public IProduct GetProductById(Guid id) => _store.FindProduct(id) ?? throw new InvalidOperationException($"Product {id} not found.");

        public IProduct TryGetProductById(Guid id) => _store.FindProduct(id);

        public IProductGroup TryGetProductGroupById(Guid id) => _store.FindGroup(id);

        public IProductSize TryGetProductSizeById(Guid id) =>
            _store.Products.Select(p => p.Scale).OfType<ProductScale>().SelectMany(s => s.Sizes).FirstOrDefault(s => s.Id == id);

        public IProductGroup TryGetParentByProduct(IProduct product) => _store.FindProduct(product?.Id ?? Guid.Empty)?.Parent;

        public IReadOnlyList<IMenuSection> GetIncludedInMenuSectionsByProduct(IProduct product) =>
            _store.FindProduct(product?.Id ?? Guid.Empty)?.MenuSections?.ToList() ?? new List<IMenuSection>();

        public byte[] TryGetProductMenuImage(IProduct product) => _store.FindProduct(product?.Id ?? Guid.Empty)?.Image;

        /// <summary>A fresh dictionary each call, keyed by the store's own product instances.</summary>
        public IReadOnlyDictionary<IProduct, decimal> GetProductsRemainingAmounts()
        {
            lock (_store.SyncRoot)
                return _store.Remaining.ToDictionary(kv => (IProduct)kv.Key, kv => kv.Value);
        }

        public IReadOnlyList<ISimpleModifier> GetCommonSimpleModifiers(IProductTemplate template, IPriceCategory priceCategory) =>
            (template as ProductTemplate)?.CommonSimpleModifiers ?? new List<ISimpleModifier>();

        public IReadOnlyList<ISimpleModifier> GetSplittableSimpleModifiers(IProductTemplate template, IPriceCategory priceCategory) =>
            (template as ProductTemplate)?.SplittableSimpleModifiers ?? new List<ISimpleModifier>();

        public IReadOnlyList<IGroupModifier> GetCommonGroupModifiers(IProductTemplate template, IPriceCategory priceCategory) =>
            (template as ProductTemplate)?.CommonGroupModifiers ?? new List<IGroupModifier>();

        public IReadOnlyList<IGroupModifier> GetSplittableGroupModifiers(IProductTemplate template, IPriceCategory priceCategory) =>
            (template as ProductTemplate)?.SplittableGroupModifiers ?? new List<IGroupModifier>();
    }
}
