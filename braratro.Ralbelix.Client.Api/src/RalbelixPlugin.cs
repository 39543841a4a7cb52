/*
 * Sets up a loyalty integration inside the front-office host: it builds three JSON-file-backed
 * caches and registers a payment processor that shares them. It then writes marketing sources,
 * order types, the terminal and usable payment types to the log. It seeds OrderService's static
 * dictionaries from recent open delivery orders whose marketing source mentions "ralbelix", then
 * subscribes to delivery updates and stock changes. HandlerDeliveryOrderUpdate turns forward
 * status moves into status messages, and the stock pipeline sends only the difference between
 * successive remaining-amount snapshots. All long-lived handles end up in one CompositeDisposable
 * that Dispose releases.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BeOpen.Devices.KeyboardListener;
using braratro.Ralbelix.Client.Api.Cache;
using braratro.Ralbelix.Client.Api.Timers;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using braratro.Ralbelix.Client.Api.Cache.Models;
using braratro.Ralbelix.Client.Api.Properties;
using braratro.Ralbelix.Client.Api.Timers.DTOs;

namespace braratro.Ralbelix.Client.Api
{
    /// <summary>
    ///     Класс плагина.
    /// </summary>
    [PluginLicenseModuleId(21016318)]
    public sealed class RalbelixPlugin : IFrontPlugin
    {
        /// <summary>
        /// Collects the menu button, both notification subscriptions, the payment processor and the
        /// order change subscriber, so a single Dispose call releases them all.
        /// </summary>
        private readonly CompositeDisposable _subscriptions;
        /// <summary>
        /// The same three cache instances are passed to PaymentProcessor and
        /// OrderChangedSubscriber, so they all read and write the same files.
        /// </summary>
        private readonly SerializableCache<ModelRalbelixOrders> _cacheRalbelixOrders;
        private readonly SerializableCache<ModelRalbelixAddCoins> _cacheRalbelixAddCoinsOffline;
        private readonly SerializableCache<ModelRalbelixActions> _cacheRalbelixActions;
        private readonly RalbelixMenuConverter _ralbelixMenuConverter;
        private readonly PaymentProcessor _paymentSystem;
        /// <summary>
        /// Replaced with a fresh list on every remaining-amount notification, so it only ever holds
        /// the most recent difference.
        /// </summary>
        public static List<RalbelixMenuItemModel> StockProducts;
        /// <summary>
        /// Set in the constructor from settings, where a configured value of 0 becomes 10; for
        /// example, 25 stays 25.
        /// </summary>
        public static int CountLoadProducts;
        /// <summary>
        /// As a static field initializer, this calls the host API when the type is first used,
        /// before the constructor's try block, so an exception here is not caught by the handlers
        /// below.
        /// </summary>
        public static IPriceCategory PriceCategory = PluginContext.Operations.GetHostTerminalsGroup().PriceCategory;

        /// <summary>
        /// Each name is joined to the plugin's data storage directory to form the cache file path.
        /// </summary>
        private const string FileNameRalbelixOrders = "RalbelixOrders.json";
        private const string FileNameRalbelixAddCoinsOffline = "RalbelixAddCoinsOffline.json";
        private const string FileNameRalbelixActions = "RalbelixActions.json";


        /// <summary>
        /// Serves as the equality rule for the Except and Intersect calls in the stock pipeline, so
        /// it decides which products count as added, changed or deleted.
        /// </summary>
        private static readonly IEqualityComparer<KeyValuePair<IProduct, decimal>> remainingsComparer =
            new ProductsComparer();


        /// <summary>
        ///     Конструктор плагина.
        /// </summary>
        public RalbelixPlugin()
        {
            // Any exception stops setup at the point where it is thrown, and fields assigned later
            // stay null; every catch only logs, so the plugin stays loaded with whatever was set
            // up before the failure.
            try
            {
                CountLoadProducts = Settings.Default.LimitSendProductsCount == 0
                    ? 10
                    : Settings.Default.LimitSendProductsCount;

                // All three caches live side by side in the directory the host returns for plugin
                // data.
                var pathRalbelixOrders = Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(),
                    FileNameRalbelixOrders);
                var pathRalbelixAddCoinsOffline = Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(),
                    FileNameRalbelixAddCoinsOffline);
                var pathRalbelixActions =
                    Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), FileNameRalbelixActions);
                _cacheRalbelixOrders = new SerializableCache<ModelRalbelixOrders>(pathRalbelixOrders);
                _cacheRalbelixAddCoinsOffline = new SerializableCache<ModelRalbelixAddCoins>(pathRalbelixAddCoinsOffline);
                _cacheRalbelixActions = new SerializableCache<ModelRalbelixActions>(pathRalbelixActions);

                PluginContext.Log.Info("Init Payment Proccessor");
                _paymentSystem = new PaymentProcessor(_cacheRalbelixOrders, _cacheRalbelixAddCoinsOffline, _cacheRalbelixActions);

                PluginContext.Log.Info("Register Payment System");
                // Failure here throws PaymentSystemRegistrationException, which skips all later
                // setup, including creation of _subscriptions.
                PluginContext.Operations.RegisterPaymentSystem(_paymentSystem);

                // A value that does not parse as a Guid only raises an on-screen error message;
                // setup continues either way.
                if (!Guid.TryParse(Settings.Default.MarketingSourcerId, out _))
                {
                    PluginContext.Operations.AddErrorMessage("Заполните поле MarketingSourcerId в  braratro.Ralbelix.Client.Api.dll.config","RALBELIX");
                }
                

                // Created only after payment registration has succeeded, which is why Dispose uses
                // a null-conditional call.
                _subscriptions = new CompositeDisposable();
                _ralbelixMenuConverter = new RalbelixMenuConverter();

                // Constructed here but added to _subscriptions only at the end, so it is disposed
                // together with everything else.
                var orderChangedSubscriber = new OrderChangedSubscriber(_cacheRalbelixAddCoinsOffline, _cacheRalbelixActions);
                // OrdersCache maps the loyalty order id taken from CustomApiData to the delivery
                // id string, and StatusCache maps that delivery id to the last status reported.
                OrderService.StatusCache = new Dictionary<string, DeliveryStatus>();
                OrderService.OrdersCache = new Dictionary<string, string>();


                var marSources = PluginContext.Operations.GetMarketingSources();
                var marInfo = string.Empty;
                foreach (var m in marSources)
                {
                    // The first entry carries the "MarketingSources:" header and each later entry
                    // starts on a new line; with no sources, an empty string is logged.
                    marInfo += string.IsNullOrEmpty(marInfo)
                        ? $"MarketingSources:\nMarketingSource: \"{m.Name}\" ID:  {m.Id}"
                        : $"\nMarketingSource: \"{m.Name}\" ID:  {m.Id}";
                }

                PluginContext.Log.Info(marInfo);

                var orderTypes = PluginContext.Operations.GetOrderTypes();
                var payTypes = PluginContext.Operations.GetActivePaymentTypes(_paymentSystem);

                PluginContext.Log.Info("=================================================================");
                PluginContext.Log.Info("=================================================================");


                var infos = string.Empty;
                foreach (var o in orderTypes)
                {
                    infos += string.IsNullOrEmpty(infos)
                        ? $"Order types:\nOrder type: \"{o.Name}\" ID: {o.Id}"
                        : $"\nOrder type: \"{o.Name}\" ID: {o.Id}";
                }

                PluginContext.Log.Info(infos);
                PluginContext.Log.Info("=================================================================");
                PluginContext.Log.Info("=================================================================");


                var terminal = PluginContext.Operations.GetHostTerminalsGroup();
                PluginContext.Log.Info($"TERMINAL : {terminal.Name} {terminal.Id}");
                PluginContext.Log.Info("=================================================================");
                PluginContext.Log.Info("=================================================================");


                // Only payment types that can be processed externally, are not hidden and are
                // enabled make it into the log.
                var paymentTypes = PluginContext
                    .Operations
                    .GetPaymentTypes()
                    .Where(p => p.CanBeExternalProcessed && !p.IsHidden && p.IsEnabled)
                    .ToList();

                var existsPaymentTypes = string.Empty;
                paymentTypes.ForEach(p =>
                {
                    existsPaymentTypes += string.IsNullOrEmpty(existsPaymentTypes)
                        ? $"Payments:\nPaymentType type: \"{p.Name}\". ID: {p.Id}"
                        : $"\nPaymentType type: \"{p.Name}\". ID: {p.Id}";
                });

                PluginContext.Log.Info(existsPaymentTypes);
                PluginContext.Log.Info("=================================================================");
                PluginContext.Log.Info("=================================================================");


                // Keeps orders whose status is ordered below Closed, that have a comment and a
                // marketing source, and were created yesterday or today.
                var openOrders = PluginContext.Operations.GetDeliveryOrders(false).Where(ord =>
                        ord.DeliveryStatus < DeliveryStatus.Closed && ord.Comment != null
                                                                   && ord.CreateTime.Date >=
                                                                   DateTime.Today.AddDays(-1)
                                                                   && ord.MarketingSource != null)
                    .ToList();
                if (openOrders != null && openOrders.Count() > 0)
                {
                    // Loyalty orders are recognized by a case-insensitive "ralbelix" in the
                    // marketing source name, and their external id is kept in CustomApiData.
                    var ralbelixOrders = openOrders.Where(d => d.MarketingSource.Name.ToLower().Contains("ralbelix")
                                                           && d.CustomApiData != null).ToList();
                    foreach (var ralbelixOrder in ralbelixOrders)
                    {
                        // Removing before adding keeps Dictionary.Add from throwing on a duplicate
                        // key; if two orders share one CustomApiData, the later one wins in
                        // OrdersCache.
                        OrderService.OrdersCache.Remove(ralbelixOrder.CustomApiData);
                        OrderService.StatusCache.Remove(ralbelixOrder.DeliveryId.ToString());
                        OrderService.OrdersCache.Add(ralbelixOrder.CustomApiData, ralbelixOrder.DeliveryId.ToString());
                        OrderService.StatusCache.Add(ralbelixOrder.DeliveryId.ToString(), ralbelixOrder.DeliveryStatus);
                    }
                }

                // The dictionaries are fully seeded before these OrderService calls run.
                OrderService.GetInstance();
                OrderService.InitTimer();

                // The handle returned for the menu button is kept so that Dispose releases it.
                _subscriptions.Add(PluginContext.Operations.AddButtonToPluginsMenu("Ralbelix: Обновить каталог",
                    this.ReloadMenu));

                // Only Updated events reach the handler; other event types on this stream are
                // filtered out.
                _subscriptions.Add(PluginContext.Notifications.DeliveryOrderChanged
                    .Where(d => d.EventType == EntityEventType.Updated)
                    .Subscribe(this.HandlerDeliveryOrderUpdate));       

                // Baseline snapshot; the Do step below overwrites this captured variable, so each
                // notification is compared with the previous one rather than with startup.
                var remainingAmounts = PluginContext.Operations.GetProductsRemainingAmounts();
                // Example: previous {A:5, B:2} and current {A:3, C:1} give Added C, Changed A and
                // Deleted B; a product whose amount is unchanged appears in none of them.
                _subscriptions.Add(PluginContext.Notifications.ProductsRemainingAmountsChanged
                    .Select(_ => PluginContext.Operations.GetProductsRemainingAmounts())
                    .Select(currentAmounts => new
                    {
                        AddedProducts = currentAmounts.Except(remainingAmounts, remainingsComparer).ToArray(),
                        ChangedProducts = currentAmounts
                            .Intersect(remainingAmounts, remainingsComparer)
                            .Where(x => x.Value - remainingAmounts[x.Key] != decimal.Zero)
                            .Select(x => x.Key)
                            .ToArray(),
                        DeletedProducts = remainingAmounts.Except(currentAmounts, remainingsComparer).ToArray(),
                        RemainingAmounts = currentAmounts
                    })
                    .Do(changes => { remainingAmounts = changes.RemainingAmounts; })
                    .Select(changes =>
                    {
                        var model = new RalbelixMenuModel();
                        // Added and changed products are sent with Hidden false and deleted ones
                        // with Hidden true; ExternalCategoryId is null when no parent group is
                        // found.
                        StockProducts = new List<RalbelixMenuItemModel>();
                        if (changes.AddedProducts.Any())
                        {
                            foreach (var item in changes.AddedProducts)
                            {
                                StockProducts.Add(new RalbelixMenuItemModel()
                                {
                                    Id = item.Key.Id.ToString(), 
                                    NameRu = item.Key.Name,
                                    Hidden = false,
                                    ExternalCategoryId = PluginContext.Operations.TryGetParentByProduct(item.Key)?.Id.ToString()
                                });
                            }

                        }

                        if (changes.ChangedProducts.Any())
                        {
                            foreach (var item in changes.ChangedProducts)
                            {

                                StockProducts.Add(new RalbelixMenuItemModel()
                                {
                                    Id = item.Id.ToString(),
                                    NameRu = item.Name,
                                    Hidden = false,
                                    ExternalCategoryId = PluginContext.Operations.TryGetParentByProduct(item)?.Id.ToString()
                                });
                            }
                        }

                        if (changes.DeletedProducts.Any())
                        {
                            foreach (var item in changes.DeletedProducts)
                            {

                                StockProducts.Add(new RalbelixMenuItemModel()
                                {
                                    Id = item.Key.Id.ToString(),
                                    NameRu = item.Key.Name,
                                    Hidden = true,
                                    ExternalCategoryId = PluginContext.Operations.TryGetParentByProduct(item.Key)?.Id.ToString()
                                });
                            }
                        }

                        return StockProducts;
                    })
                    .Where(products => products.Any())
                    .Subscribe(products =>
                    {
                        RalbelixMenuService.PutItems(products);
                    }));

                // Starts the menu service timer after the stock subscription is in place.
                RalbelixMenuService.InitTimer();

                // Added last so Dispose also disposes the payment processor and the order change
                // subscriber.
                _subscriptions.Add(_paymentSystem);
                _subscriptions.Add(orderChangedSubscriber);

                PluginContext.Log.InfoFormat("Payment system '{0}': '{1}' was successfully registered on server.",
                    _paymentSystem.PaymentSystemKey, _paymentSystem.PaymentSystemName);
            }
            catch (LicenseRestrictionException ex)
            {
                // License errors are logged as warnings; setup after the throwing call is skipped.
                PluginContext.Log.Warn(ex.Message);
            }
            catch (PaymentSystemRegistrationException ex)
            {
                // _paymentSystem is assigned before RegisterPaymentSystem is called, so its key
                // and name are available for this message.
                PluginContext.Log.WarnFormat("Payment system '{0}': '{1}' wasn't registered. Reason: {2}",
                    _paymentSystem.PaymentSystemKey, _paymentSystem.PaymentSystemName, ex.Message);
            }
            catch (Exception ex)
            {
                // Any other startup error is logged twice: once with the exception and once with
                // its stack trace.
                PluginContext.Log.Error("Error start Ralbelix plugin.", ex);
                PluginContext.Log.Error(ex.StackTrace);
            }
        }


        /// <summary>
        /// Reports a delivery status change to the loyalty service only for orders registered in
        /// OrdersCache, looking them up by delivery id.
        /// </summary>
        public void HandlerDeliveryOrderUpdate(EntityChangedEventArgs<IDeliveryOrder> obj)
        {
            try
            {
                // Reverse lookup by value scans OrdersCache linearly; a default pair (null key and
                // value) means the delivery is not a tracked loyalty order.
                if (!OrderService.OrdersCache.FirstOrDefault(x => x.Value == obj.Entity.DeliveryId.ToString()).Equals(default(KeyValuePair<string, string>)))
                {
                    // A tracked order with no recorded previous status is ignored entirely.
                    if (OrderService.StatusCache.ContainsKey(obj.Entity.DeliveryId.ToString()))
                    {
                        var oldStatus = OrderService.StatusCache[obj.Entity.DeliveryId.ToString()];
                        var newStatus = obj.Entity.DeliveryStatus;
                        var orderId = OrderService.OrdersCache.FirstOrDefault(x => x.Value == obj.Entity.DeliveryId.ToString()).Key;

                        var statusInfo = string.Empty;
                        // True only when Items is non-null and every product item has a
                        // CookingFinishTime; null when Items is null; an order with no product
                        // items gives true.
                        var isCooked = obj.Entity.Items?.OfType<IOrderProductItem>()
                            .All(i => i.CookingFinishTime != null);

                        PluginContext.Log.Info($"{newStatus} > {oldStatus}");
                        // Status may only move forward in enum order; repeated or backward updates
                        // such as Cooking to Cooking are ignored and leave StatusCache unchanged.
                        if (newStatus <= oldStatus)
                            return;
                        // Stored before the calls below, so if sending fails, a repeat of the same
                        // status is still suppressed next time.
                        OrderService.StatusCache[obj.Entity.DeliveryId.ToString()] = newStatus;

                        switch (newStatus)
                        {
                            case DeliveryStatus.Cooking:
                                // During Cooking, an order whose items are all finished is
                                // reported as ready to ship instead of cooking.
                                statusInfo = isCooked == true ? RalbelixConstants.OrderReadyToShip : RalbelixConstants.OrderCooking;
                                break;
                            case DeliveryStatus.Shipped:
                                statusInfo = RalbelixConstants.OrderShipped;
                                break;
                            case DeliveryStatus.Delivered:
                                statusInfo = RalbelixConstants.OrderDelivered;
                                break;
                            case DeliveryStatus.Closed:
                                // A closed order is first marked paid in OrderService and then
                                // reported as closed.
                                OrderService.SetPaid(orderId);
                                statusInfo = RalbelixConstants.OrderClosed;
                                break;
                            case DeliveryStatus.Cancelled:
                                // A cancelled order is cancelled in OrderService before the
                                // cancellation message is sent.
                                OrderService.CancelOrder(orderId);
                                statusInfo = RalbelixConstants.OrderCancelled;
                                break;
                        }

                        // Statuses not handled by the switch still reach this call with an empty
                        // statusInfo.
                        OrderService.SendOrderInfoToRalbelix(orderId, obj.Entity, statusInfo);
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged here and does not reach the notification stream that
                // invoked this handler.
                PluginContext.Log.Error($"{ex}");
            }
        }


        /// <summary>
        /// The view manager and printer tuple is ignored; the button always pushes the whole menu
        /// through PutMenu.
        /// </summary>
        private void ReloadMenu((IViewManager, IReceiptPrinter) tuple)
        {
            RalbelixMenuService.PutMenu();
        }

        /// <inheritdoc />
        public void Dispose()
        {
           
           // The null-conditional call covers a constructor that threw before _subscriptions was
           // created.
           _subscriptions?.Dispose();
           
        }
    }
}
