/*
 * Polls a remote order service on a timer and turns each pending order into a delivery order on
 * the front, then reports the result back over HTTP. InitTimer starts a Timer that runs
 * CheckOrders at once and then every OrderCheckMinute minutes. CheckOrders fetches orders into
 * RalbelixOrders and starts one thread per order whose id is not yet in _handledOrderId. Each
 * thread runs ProcessingRalbelixOrder: CreateDelivery stages the client, delivery, dishes,
 * packages, gifts, payments, comment, marketing source and time in one edit session and submits
 * it, then the order is marked processed and an accepted status is sent. Static lists and
 * dictionaries are shared by all threads, and their Add calls are made under _locker.
 */
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Editors;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using braratro.Ralbelix.Client.Api.Properties;
using braratro.Ralbelix.Client.Api.Timers.DTOs;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Search;
using System.Text;
using Resto.Front.Api.Editors.Stubs;
using Resto.Front.Api.Data.Payments;
using ICredentials = Resto.Front.Api.Data.Security.ICredentials;

namespace braratro.Ralbelix.Client.Api.Timers
{
    /// <summary>
    /// Every member is static, and the constructor is empty, so the instance that GetInstance hands
    /// out carries no state of its own.
    /// </summary>
    public class OrderService
    {
        /// <summary>
        /// Created lazily by GetInstance while _locker is held.
        /// </summary>
        private static OrderService _instance { get; set; }

        /// <summary>
        /// Guards the GetInstance check and every Add to _handledOrderId, OrdersCache and
        /// StatusCache made by the order threads.
        /// </summary>
        private static readonly object _locker = new object();

        /// <summary>
        /// Ids of service orders already given to a worker thread. Nothing in this class removes an
        /// id, so a failed order is not tried again by later ticks.
        /// </summary>
        private static List<string> _handledOrderId = new List<string>();

        /// <summary>
        /// Set by each TryAddPaymentsToOrder call. All order threads overwrite this one field.
        /// </summary>
        private static IDiscountType _discount;

        /// <summary>
        /// Read once, when the class is initialised, from the host terminals group. The
        /// compound-item modifier lookup uses it to get the modifiers for that price category.
        /// </summary>
        public static Resto.Front.Api.Data.Orders.IPriceCategory PriceCategory = PluginContext.Operations.GetHostTerminalsGroup().PriceCategory;
        public OrderService(){}
        
        /// <summary>
        /// Only GetRalbelixOrders replaces this list, and CheckOrders walks it on every tick.
        /// </summary>
        public static List<RalbelixOrderDTO> RalbelixOrders { get; set; }
        /// <summary>
        /// Maps a service order id to the front delivery id it produced. ProcessingRalbelixOrder only
        /// reports an order back when this map holds its id.
        /// </summary>
        public static Dictionary<string, string> OrdersCache { get; set; }
        /// <summary>
        /// Front delivery id to the last known status. It is never initialised here, so it must be
        /// set elsewhere before the first order reaches ProcessingRalbelixOrder.
        /// </summary>
        public static Dictionary<string, DeliveryStatus> StatusCache { get; set; }
        private static TimerCallback _callBack { get; set; }
        /// <summary>
        /// Holding the Timer in a static property keeps it reachable, so it is not
        /// garbage-collected while the plugin runs.
        /// </summary>
        private static Timer _timer { get; set; }


        /// <summary>
        /// Every call takes the lock, so only one thread can run the null check and construction at
        /// a time.
        /// </summary>
        public static OrderService GetInstance()
        {
            lock (_locker)
            {
                if (_instance == null)
                {
                    _instance = new OrderService();
                    PluginContext.Log.Info("OrderService instance constructed!");
                }
            }

            return _instance;
        }

        /// <summary>
        /// A due time of 0 makes the first check run right away on a thread-pool thread. The period
        /// is in milliseconds: 5 minutes gives 5 * 60 * 1000 = 300000. A tick that runs longer than
        /// the period does not block the next one, which starts on another thread.
        /// </summary>
        public static void InitTimer()
        {
            _callBack = new TimerCallback(CheckOrders);
            _timer = new Timer(_callBack, null, 0, Settings.Default.OrderCheckMinute * 60 * 1000);
        }

        /// <summary>
        /// Runs on a timer thread. Every exception is caught, logged at Info level and swallowed,
        /// so later ticks still fire.
        /// </summary>
        private static void CheckOrders(object state)
        {
            try
            {
                // OrdersCache is created here, on the first tick, before any worker thread can
                // read it.
                OrdersCache = (OrdersCache ?? new Dictionary<string, string>());
                // When a fetch fails, RalbelixOrders keeps its previous value, so the orders from
                // the last successful fetch are walked again. The _handledOrderId check below is
                // what keeps them from being created twice.
                GetRalbelixOrders();
                // An empty or missing list ends the tick without starting any threads.
                if (RalbelixOrders == null || RalbelixOrders.Count == 0)
                {
                    return;
                }

                foreach (var order in RalbelixOrders)
                {
                    // The lock covers only the Contains check. The id is added later, by the
                    // worker thread in ProcessingRalbelixOrder.
                    lock (_locker)
                    {
                        if (_handledOrderId.Contains(order.DeliveryData.Id))
                        {
                            continue;
                        }
                    }

                    // Each order gets its own new thread, so the orders of one tick are created in
                    // parallel. The lambda captures the foreach variable, which C# makes a fresh
                    // variable on each iteration, so each thread sees its own order.
                    new Thread(() => //Создание параллельного потока
                    {
                        ProcessingRalbelixOrder(order);
                    }).Start();
                }
            }
            catch (Exception ex)
            {
                PluginContext.Log.Info($"{ex}");
            }
        }

        /// <summary>
        /// Sequence for one order: create the front delivery, check that it was recorded in
        /// OrdersCache, mark it processed on the service, send the accepted status, then cache the
        /// status as Unconfirmed.
        /// </summary>
        private static void ProcessingRalbelixOrder(RalbelixOrderDTO order)
        {
            // The id is recorded before any work starts, so later ticks skip this order even if
            // creation fails or throws.
            lock (_locker) _handledOrderId.Add(order.DeliveryData.Id);
            try
            {
                var deliveryOrder = CreateDelivery(order);
                // A null result means CreateDelivery has already reported the error to the service
                // and logged it.
                if (deliveryOrder == null)
                {
                    return;
                }

                // CreateDelivery adds the id to OrdersCache only when SubmitChanges returned
                // entities. Without that entry nothing is sent back to the service.
                if (OrdersCache.ContainsKey(order.DeliveryData.Id) == false)
                {
                    return;
                }

                // Mark processed on the service first, then report acceptance. An exception in
                // either call skips the StatusCache entry, and the catch below logs it.
                CreateRalbelixOrderOnBraratro(order);

                SendOrderInfoToRalbelix(order.DeliveryData.Id, deliveryOrder, RalbelixConstants.OrderAccepted);

                // The key is the front delivery id, not the service id. Dictionary.Add throws on a
                // duplicate key, and the catch below handles that.
                lock (_locker) StatusCache.Add(deliveryOrder.DeliveryId.ToString(), DeliveryStatus.Unconfirmed);
            }
            catch (Exception e)
            {
                // Logs the client info as JSON. It uses the inner exception's message when there
                // is one, because wrapped errors carry the useful text there.
                PluginContext.Log.Error($"An error occurred while creating a delivery order. Order:\n ID - {order.DeliveryData.Id}|\n Client - {JsonConvert.SerializeObject(order.DeliveryData.ClientInfo)}|\n Error message: {e.InnerException?.Message ?? e.Message}");
            }
        }


        #region Get & Send to RALBELIX


        /// <summary>
        /// Fetches pending orders. On a transport error or a "response":false body, RalbelixOrders is
        /// left unchanged.
        /// </summary>
        private static void GetRalbelixOrders()
        {
            try
            {
                // The API key goes in the query string. The logged URL on the next line replaces
                // it with "***".
                var request = (HttpWebRequest)WebRequest.Create(Settings.Default.RalbelixHost + "/rest/delivery/getBraratroOrders?" + "_apikey=" + Settings.Default.ApiKey);
                PluginContext.Log.Info("GetRalbelixOrders URL ::: " + Settings.Default.RalbelixHost +
                    "/rest/delivery/getBraratroOrders?" + "_apikey=" + "***");
                // A POST with an empty body: ContentLength is 0, so no request stream is written.
                request.Method = "POST";
                // The timeout is 600000 ms, which is 10 minutes. The other calls here that set a
                // timeout use the same value.
                request.Timeout = 600000;
                request.ContentType = "application/json";
                request.ContentLength = 0;

                // The using declaration disposes the response at the end of the try block.
                using var response = request.GetResponse();
                string result = new StreamReader(response.GetResponseStream()).ReadToEnd();
                PluginContext.Log.Info("GetRalbelixOrders Response ::: " + result);

                // A plain substring test. It only matches the exact text "response":false with no
                // whitespace around the colon.
                if (result.Contains("\"response\":false"))
                {
                    PluginContext.Log.Warn("[GetRalbelixOrders] - Incorrect response.");
                    return;
                }

                // A null body or a null Response property sets RalbelixOrders to null, and
                // CheckOrders treats that as no orders.
                RalbelixOrders = JsonConvert.DeserializeObject<RalbelixOrders>(result)?.Response;
            }
            catch (Exception e)
            {
                PluginContext.Log.Info($"Got error in GetRalbelixOrders.\n{e}");
            }
        }

        /// <summary>
        /// Has no catch of its own, so an HTTP error propagates to ProcessingRalbelixOrder and the
        /// status report after it is skipped.
        /// </summary>
        private static void CreateRalbelixOrderOnBraratro(RalbelixOrderDTO ralbelixOrder)
        {
            var request = (HttpWebRequest)WebRequest.Create(Settings.Default.RalbelixHost + "/rest/delivery/setOrderProcessed?" + "_apikey=" + Settings.Default.ApiKey);
            PluginContext.Log.Info("CreateRalbelixOrderOnBraratro URL ::: " + Settings.Default.RalbelixHost +
                    "/rest/delivery/setOrderProcessed?" + "_apikey=" + "***");
            request.Method = "POST";
            request.Timeout = 600000;
            request.ContentType = "application/json";

            // The anonymous property name becomes the JSON key. An id of 42 is sent as
            // {"sourceOrderId":"42"} if the id is a string.
            var jsonObject = JsonConvert.SerializeObject(new {sourceOrderId = ralbelixOrder.DeliveryData.Id });
            PluginContext.Log.Info("Request ::: " + jsonObject);

            // The body is encoded as UTF-8 and fully written, and the stream closed, before
            // GetResponse sends the request.
            byte[] buffer = Encoding.UTF8.GetBytes(jsonObject);
            using (var stream = request.GetRequestStream())
            {
                stream.Write(buffer, 0, buffer.Length);
            }

            using var response = request.GetResponse();
            string result = new StreamReader(response.GetResponseStream()).ReadToEnd();
            PluginContext.Log.Info("Response ::: " + result);
        }

        /// <summary>
        /// Posts the service order id, with the error text under the key "amsg". It is called from
        /// the catch blocks in this file. It has no handler of its own, so a failed send throws out
        /// of the catch block that called it.
        /// </summary>
        private static void SendBraratroOrderError(string errorMessage, RalbelixOrderDTO ralbelixOrder)
        {
            var request = (HttpWebRequest)WebRequest.Create(Settings.Default.RalbelixHost + "/rest/delivery/sendBraratroOrderError?" + "_apikey=" + Settings.Default.ApiKey);
            PluginContext.Log.Info("SendBraratroOrderError URL ::: \n " + Settings.Default.RalbelixHost +
                    "/rest/delivery/sendBraratroOrderError?" + "_apikey=" + "***");
            request.Method = "POST";
            request.Timeout = 600000;
            request.ContentType = "application/json";

            var jsonObject = JsonConvert.SerializeObject(new { sourceOrderId = ralbelixOrder.DeliveryData.Id, amsg = errorMessage });
            PluginContext.Log.Info("Request ::: " + jsonObject);

            byte[] buffer = Encoding.UTF8.GetBytes(jsonObject);
            using (var stream = request.GetRequestStream())
            {
                stream.Write(buffer, 0, buffer.Length);
            }

            using var response = request.GetResponse();
            string result = new StreamReader(response.GetResponseStream()).ReadToEnd();
            PluginContext.Log.Info("Response ::: " + result);
        }

        /// <summary>
        /// Public, so other code can report later status changes as well as the accepted status
        /// sent here. The delivery order is serialised into BraratroOrder first, and then the whole
        /// DTO is serialised, so the order reaches the service as a JSON string nested inside the
        /// JSON body.
        /// </summary>
        public static void SendOrderInfoToRalbelix(string sourceOrderId, IDeliveryOrder deliveryOrder, string status)
        {
            // Used for both serialisations. Null members are dropped, and reference loops in the
            // front's object graph are skipped instead of throwing.
            var jsonSerializerSettings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore, ReferenceLoopHandling = ReferenceLoopHandling.Ignore };
            var orderInfo = new RalbelixOrderStatusChangeRequestDTO
            {
                OrderId = sourceOrderId,
                ExternalStatusId = status,
                BraratroOrderId = deliveryOrder.DeliveryId.ToString(),
                BraratroOrder = JsonConvert.SerializeObject(deliveryOrder, jsonSerializerSettings)
            };

            var request = (HttpWebRequest)WebRequest.Create(Settings.Default.RalbelixHost + "/rest/delivery/changeStatus?" + "_apikey=" + Settings.Default.ApiKey);
            PluginContext.Log.Info("SendOrderInfoToRalbelix URL ::: " + Settings.Default.RalbelixHost +
                    "/rest/delivery/changeStatus?" + "_apikey=" + "***");
            request.Method = "POST";
            request.Timeout = 600000;
            request.ContentType = "application/json";

            var jsonObject = JsonConvert.SerializeObject(orderInfo, jsonSerializerSettings);
            PluginContext.Log.Info("SendOrderInfoToRalbelix Request ::: " + jsonObject);

            byte[] buffer = Encoding.UTF8.GetBytes(jsonObject);
            using (var stream = request.GetRequestStream())
            {
                stream.Write(buffer, 0, buffer.Length);
            }

            using var response = request.GetResponse();
            string result = new StreamReader(response.GetResponseStream()).ReadToEnd();
            PluginContext.Log.Info("SendOrderInfoToRalbelix Response ::: " + result);
        }

        /// <summary>
        /// No Timeout is set here, so the HttpWebRequest default of 100 seconds applies.
        /// </summary>
        public static void SetPaid(string sourceOrderId)
        {
            var request = (HttpWebRequest)WebRequest.Create(Settings.Default.RalbelixHost + "/rest/delivery/setPaid?" + "_apikey=" + Settings.Default.ApiKey);
            PluginContext.Log.Info("SetPaid URL ::: " + Settings.Default.RalbelixHost +
                    "/rest/delivery/setPaid?" + "_apikey=" + "***");
            request.Method = "POST";
            request.ContentType = "application/json";

            var jsonObject = JsonConvert.SerializeObject(new { sourceOrderId });
            // GetLeftPart(UriPartial.Path) cuts the URI before the query string, so the logged
            // text does not contain the API key.
            PluginContext.Log.Info($"Request {request.RequestUri.GetLeftPart(UriPartial.Path)} ::: {jsonObject}");

            byte[] buffer = Encoding.UTF8.GetBytes(jsonObject);
            using (var stream = request.GetRequestStream())
            {
                stream.Write(buffer, 0, buffer.Length);
            }

            using var response = request.GetResponse();
            string result = new StreamReader(response.GetResponseStream()).ReadToEnd();
            PluginContext.Log.Info("Response ::: " + result);
        }

        /// <summary>
        /// Same request shape as SetPaid, with the 10-minute timeout. Exceptions reach the caller.
        /// </summary>
        public static void CancelOrder(string sourceOrderId)
        {
            var request = (HttpWebRequest)WebRequest.Create(Settings.Default.RalbelixHost + "/rest/delivery/cancelOrder?" + "_apikey=" + Settings.Default.ApiKey);
            PluginContext.Log.Info("CancelOrder URL ::: " + Settings.Default.RalbelixHost +
                    "/rest/delivery/cancelOrder?" + "_apikey=" + "***");
            request.Method = "POST";
            request.Timeout = 600000;
            request.ContentType = "application/json";

            var jsonObject = JsonConvert.SerializeObject(new { sourceOrderId });
            PluginContext.Log.Info("Request ::: " + jsonObject);

            byte[] buffer = Encoding.UTF8.GetBytes(jsonObject);
            using (var stream = request.GetRequestStream())
            {
                stream.Write(buffer, 0, buffer.Length);
            }

            using var response = request.GetResponse();
            string result = new StreamReader(response.GetResponseStream()).ReadToEnd();
            PluginContext.Log.Info("Response ::: " + result);
        }
        #endregion

        #region Create purchase

        /// <summary>
        /// Every step before SubmitChanges only stages changes in the edit session, so nothing
        /// reaches the front until the submit. Any exception, such as an unknown product, modifier
        /// or payment type, is reported to the service, logged, and turned into a null return. In
        /// that case no delivery is created.
        /// </summary>
        private static IDeliveryOrder CreateDelivery(RalbelixOrderDTO ralbelixOrder)
        {
            try
            {
                var service = PluginContext.Operations;

                var orderTypeId = ralbelixOrder.DeliveryData.OrderTypeId;
                // OrderTypeId is nullable. A missing type stops the order before a session is
                // opened.
                if (orderTypeId == null)
                {
                    throw new Exception($"OrderType ({ralbelixOrder.DeliveryData.OrderTypeId}) not found for order {ralbelixOrder.DeliveryData.Id}");
                }

                // The null check above guarantees a value here, so GetValueOrDefault never falls
                // back to the default.
                var orderType = service.GetOrderTypeById(orderTypeId.GetValueOrDefault());

                bool paymentsAdded = false;
                // The credentials from the configured PIN are used for the client lookup, for
                // street creation and for both SubmitChanges calls.
                var credentials = PluginContext.Operations.AuthenticateByPin(Settings.Default.Pin);
                string errorMessage = string.Empty;
                var session = PluginContext.Operations.CreateEditSession();

                RalbelixStubOrder ralbelixOrderData;
                bool addressAddSuccess;
                // On failure TryCreateRalbelixOrder has already reported its own error. The
                // exception thrown here is caught below and reported once more, with the text
                // "Create Order Exception".
                if (!TryCreateRalbelixOrder(session, credentials, ralbelixOrder, orderType, out ralbelixOrderData, out errorMessage, out addressAddSuccess))
                {
                    throw new JsonException("Create Order Exception");
                }

                // Items are staged in this order: dishes, then packages, then gifts. An exception
                // in any one of them aborts the whole order.
                foreach (var item in ralbelixOrder.BasketContent.Dishes)
                {
                    CreateOrderItem(item, session, ralbelixOrderData);
                }

                foreach (var package in ralbelixOrder.BasketContent.Packages)
                {
                    CreateOrderItemPackage(package, session, ralbelixOrderData);
                }

                foreach (var giftItem in ralbelixOrder.BasketContent.Gifts)
                {
                    CreateOrderGifts(giftItem, session, ralbelixOrderData);
                }

                // An order with no payments leaves paymentsAdded false, so the "Error to add
                // payment" message below is still raised even though nothing failed.
                if (ralbelixOrder.DeliveryData.Payments.Count > 0)
                {
                    // TryAddPaymentsToOrder reports its own errors and returns false instead of
                    // throwing, so the order is still submitted when its payments fail.
                    paymentsAdded = TryAddPaymentsToOrder(ralbelixOrder.DeliveryData.Payments, session, ralbelixOrderData, ralbelixOrder);
                }

                // Both branches store the service id as custom API data. When the street could not
                // be resolved, the delivery carries the placeholder address from
                // TryCreateRalbelixOrder, and the raw address text is added to the comment.
                if (addressAddSuccess)
                {
                    session.ChangeDeliveryCustomApiData(ralbelixOrder.DeliveryData.Id ?? "", ralbelixOrderData.DeliveryOrderStub);
                    session.ChangeDeliveryComment("Ralbelix: " + ralbelixOrder.DeliveryData.Comment + " \n orderId : " + ralbelixOrder.DeliveryData.Id, ralbelixOrderData.DeliveryOrderStub);
                }
                else 
                {
                    session.ChangeDeliveryCustomApiData(ralbelixOrder.DeliveryData.Id ?? "", ralbelixOrderData.DeliveryOrderStub);
                    session.ChangeDeliveryComment("Ralbelix: " + ralbelixOrder.DeliveryData.Comment + "  Address: " + ralbelixOrder.DeliveryData.Adress.Adress + " \n orderId : " + ralbelixOrder.DeliveryData.Id, ralbelixOrderData.DeliveryOrderStub);
                }

                // The marketing source is only set when the setting parses as a Guid.
                if (Guid.TryParse(Settings.Default.MarketingSourcerId, out var marketingSourceId))
                {
                    var marketingSource = PluginContext.Operations.GetMarketingSourceById(marketingSourceId);
                    session.ChangeDeliveryMarketingSource(ralbelixOrderData.DeliveryOrderStub, marketingSource);
                }

                // The parsed time is local, as the terminal's clock. A parsed time that is not in
                // the future keeps the default set at creation, current time plus the default
                // delivery duration.
                if (DateTime.TryParse(ralbelixOrder.DeliveryData.ExpectedTime, out var time))
                {
                    if(time > DateTime.Now)
                    {
                        session.ChangeDeliveryExpectedDeliverTime(time, ralbelixOrderData.DeliveryOrderStub);
                    }
                }

                // Applies every staged change in one call, with the PIN credentials. The result
                // maps each stub to the entity that was created from it.
                var submitedEntities = PluginContext.Operations.SubmitChanges(credentials, session);
                if (submitedEntities != null)
                {
                    // Stores the service id with the new front delivery id, which
                    // ProcessingRalbelixOrder checks for. Add throws if the service id is already
                    // a key.
                    lock (_locker) OrdersCache.Add(ralbelixOrder.DeliveryData.Id, submitedEntities.Get(ralbelixOrderData.DeliveryOrderStub).DeliveryId.ToString());
                }

                if (paymentsAdded == false)
                {
                    // The order has already been submitted at this point, so this message does not
                    // undo it. One log line is written per requested payment, giving its type id.
                    PluginContext.Operations.AddErrorMessage("Error to add payment", "RALBELIX");
                    foreach (var t in ralbelixOrder.DeliveryData.Payments)
                    {
                        PluginContext.Log.Error("Errorto add payment :: " + (t.PaymentTypeId));
                    }
                }

                // Resolves the delivery stub to the submitted delivery order, which the caller
                // reports back to the service.
                return submitedEntities.Get(ralbelixOrderData.DeliveryOrderStub);
            }
            catch (Exception e)
            {
                // Only the exception message is sent to the service. The full exception goes to
                // the log.
                SendBraratroOrderError(e.Message, ralbelixOrder);

                PluginContext.Log.Error($"Error in Create Delivery Order :: {e}");
                return null;
            }
        }

        /// <summary>
        /// Follows the same path as CreateOrderItem, with two differences: an id that is not a Guid
        /// skips the gift silently, and a plain gift product is added with price 0. The compound
        /// branch passes no price.
        /// </summary>
        private static void CreateOrderGifts(Dish item, IEditSession session, RalbelixStubOrder ralbelixOrderData)
        {
            decimal price = 0;
            if (!Guid.TryParse(item.BaseItemId, out var productId))
            {
                return;
            }
            IProduct prod = PluginContext.Operations.TryGetProductById(productId) ??
                            throw new Exception("Product with ID " + item.BaseItemId + " not found.");

            // Without a size id, the product is added with no size.
            IProductSize prodSize = item.Size.HasValue ? PluginContext.Operations.TryGetProductSizeById(item.Size.Value) : null;

            PluginContext.Log.Info(string.Format("Adding gift : {0} of count {1}", prod.Name, item.Amount));

            // A product with no template is added as a plain item. Otherwise it becomes a compound
            // item, built from its template, with the product itself as the primary component.
            if (prod.Template == null)
            {
                INewOrderProductItemStub orderProd = session.AddOrderProductItem(item.Amount,
                    prod, ralbelixOrderData.OrderStub, ralbelixOrderData.OrderGuestItemStub, prodSize, price: price);
                FillOrderItemModifiers(item, session, ralbelixOrderData.OrderStub, orderProd);
                return;
            }

            INewOrderCompoundItemStub compundItem = session.AddOrderCompoundItem(prod, ralbelixOrderData.OrderStub, ralbelixOrderData.OrderGuestItemStub, prodSize);
            INewOrderCompoundItemComponentStub componentItem = session.AddPrimaryComponent(prod, ralbelixOrderData.OrderStub, compundItem);
            // AddOrderCompoundItem takes no amount, so the amount is set in a separate step after
            // the item is created.
            session.ChangeOrderCookingItemAmount(item.Amount, compundItem, ralbelixOrderData.OrderStub);
            PluginContext.Log.Info("And it is compound: " + prod.Template.Name);
            FillOrderItemModifiers(item, prod, session, componentItem, ralbelixOrderData.OrderStub, compundItem);
        }

        /// <summary>
        /// The null or empty check sits outside the try, so it throws to the caller instead of
        /// returning false. CreateDelivery only calls this method when there is at least one
        /// payment.
        /// </summary>
        private static bool TryAddPaymentsToOrder(List<Payment> payments, IEditSession session, RalbelixStubOrder ralbelixOrderData, RalbelixOrderDTO ralbelixOrder)
        {
            if (payments == null || payments.Count == 0)
            {
                throw new Exception("Payments info in request is null.");
            }

            try
            {
                // Payment types are fetched once and reused for every payment in the list.
                IReadOnlyList<IPaymentType> paymentTypes = PluginContext.Operations.GetPaymentTypes();

                foreach (var ralbelixPayment in payments)
                {
                    // A payment with no type id is mapped to the first payment type whose name
                    // contains "ralbelix", and is always added as not processed. When no such type
                    // exists, the payment is dropped silently.
                    if (ralbelixPayment.PaymentTypeId == null)
                    {
                        var paymentRalbelixType = paymentTypes.FirstOrDefault(x => x.Name.ToLower().Contains("ralbelix"));

                        if (paymentRalbelixType != null)
                        {
                            // The amount arrives in hundredths: 12550 becomes 125.50.
                            var amount = Convert.ToDecimal(ralbelixPayment.Amount) / 100;
                            session.AddExternalPaymentItem(amount, false, null, null, paymentRalbelixType, ralbelixOrderData.DeliveryOrderStub);
                        }
                    }
                    else
                    {
                        // Matching compares Guid.ToString(), which is lowercase and hyphenated,
                        // with the given text. An id in uppercase or in braces finds no type and
                        // throws.
                        var paymentType = paymentTypes.FirstOrDefault(payment => payment.Id.ToString() == ralbelixPayment.PaymentTypeId) ??
                            throw new Exception("No payment type for key " + ralbelixPayment.PaymentTypeId + " found");

                        // Paid payments are added with their amount and marked as processed.
                        // Unpaid ones are added with amount 0: Paid false with Amount 5000 gives a
                        // zero, unprocessed payment.
                        var amount = (ralbelixPayment.Paid == true) ? (Convert.ToDecimal(ralbelixPayment.Amount) / 100) : decimal.Zero;
                        session.AddExternalPaymentItem(amount, ralbelixPayment.Paid, null, null, paymentType, ralbelixOrderData.DeliveryOrderStub);
                    }
                }

                // Stored in a static field shared by all order threads. The first discount type
                // whose name contains "ralbelix" is used.
                _discount = PluginContext.Operations.GetDiscountTypes()
                    .FirstOrDefault(r => r.Name.ToLower().Contains("ralbelix"));

                // The discount is added only when such a type exists and the sum is non-zero.
                // DiscountSum is passed as given, without the division by 100 used for payment
                // amounts.
                if (_discount != null && ralbelixOrder.DeliveryData.DiscountSum != decimal.Zero)
                {
                    session.AddFlexibleSumDiscount(ralbelixOrder.DeliveryData.DiscountSum, _discount, ralbelixOrderData.OrderStub);
                }

                return true;
            }
            catch (Exception e)
            {
                // Payments staged before the failure stay in the session and are submitted with
                // the order.
                SendBraratroOrderError(e.Message, ralbelixOrder);

                return false;
            }
        }

        /// <summary>
        /// Wraps the front's client lookup in the try-pattern. A null result gives false, with
        /// clientStub null.
        /// </summary>
        private static bool TryGetClientByPhone(ICredentials credentials,string phone, out IClientStub clientStub) 
        {
            clientStub = PluginContext.Operations.TryGetClientByPhone(credentials, phone);
            if (clientStub != null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Stages the client, the delivery order and one guest, and fills RalbelixStubOrder with
        /// their stubs for the later item, payment and comment calls. Every out parameter is set
        /// first, so the failure path also returns defined values.
        /// </summary>
        private static bool TryCreateRalbelixOrder(IEditSession session,ICredentials credentials, RalbelixOrderDTO order, Resto.Front.Api.Data.Organization.IOrderType orderType, out RalbelixStubOrder ralbelixOrderData, out string errorMessage, out bool addressAddSuccess)
        {
            ralbelixOrderData = new RalbelixStubOrder();
            errorMessage = string.Empty;
            addressAddSuccess = false;
            try
            {
                Resto.Front.Api.Data.Brd.AddressDto addressDto = new Resto.Front.Api.Data.Brd.AddressDto();
                // The address is resolved only for courier delivery. For DeliveryByClient the
                // empty address is replaced by null further down.
                if (orderType.OrderServiceType == OrderServiceTypes.DeliveryByCourier)
                {
                    if (TryAddStreetRalbelixOrder(credentials, order, out addressDto))
                    {
                        addressAddSuccess = true;
                    }
                    else 
                    {
                        addressAddSuccess = false;

                        // Fallback when the street cannot be resolved: the last region, or
                        // Guid.Empty when there are no regions, a fixed street id, and "1" for
                        // house, building and flat.
                        var lastRegion = PluginContext.Operations.GetRegions().LastOrDefault();

                        addressDto = new Resto.Front.Api.Data.Brd.AddressDto
                        {
                            StreetId = Guid.Parse("f8aaf1ec-8f46-907f-9357-e4c27bab5f78"),
                            RegionId = lastRegion == null ? Guid.Empty : lastRegion.Id,
                            House = "1",
                            Building = "1",
                            Flat = "1",
                        };
                    }
                }

                // The delivery is assigned to the last user GetUsers returns. Last throws on an
                // empty list, and the catch below handles that.
                var user = PluginContext.Operations.GetUsers().Last();
                DateTime currentTime = DateTime.Now;

                switch (orderType.OrderServiceType)
                {
                    case OrderServiceTypes.DeliveryByClient:
                    case OrderServiceTypes.DeliveryByCourier:
                    {
                        // A client with the same phone is reused. Otherwise a new client is staged
                        // in this session, with that phone as its main number.
                        if (!TryGetClientByPhone(credentials, order.DeliveryData.ClientInfo.Phone, out IClientStub clientStub))
                        {
                            List<Resto.Front.Api.Data.Brd.PhoneDto> phoneList = new List<Resto.Front.Api.Data.Brd.PhoneDto>
                            {
                                new Resto.Front.Api.Data.Brd.PhoneDto
                                {
                                    IsMain = true,
                                    PhoneValue = order.DeliveryData.ClientInfo.Phone
                                }
                            };
                            clientStub = session.CreateClient(Guid.NewGuid(), order.DeliveryData.ClientInfo.Name, phoneList, null, DateTime.Now);
                        }
                        // The expected time defaults to now plus the host's default delivery
                        // duration: 60 minutes at 12:00 gives 13:00. CreateDelivery may replace it
                        // later.
                        var deliveryTotalMinutes = PluginContext.Operations.GetHostDeliverySettings().DefaultDeliveryDuration.TotalMinutes;

                        var defDate = currentTime.AddMinutes(deliveryTotalMinutes);
                        if (orderType.OrderServiceType == OrderServiceTypes.DeliveryByClient)
                        {
                            addressDto = null;
                        }
                        // The delivery stub also serves as the order stub, since the item and
                        // discount calls take the order interface.
                        ralbelixOrderData.DeliveryOrderStub = session.CreateDeliveryOrder(null, currentTime, order.DeliveryData.ClientInfo.Phone, addressDto, defDate, orderType, clientStub, user, TimeSpan.FromMinutes(deliveryTotalMinutes));
                        ralbelixOrderData.OrderStub = ralbelixOrderData.DeliveryOrderStub;
                        // The guest is named after the client, and every dish, package and gift is
                        // added to this one guest.
                        ralbelixOrderData.OrderGuestItemStub = session.AddOrderGuest(order.DeliveryData.ClientInfo.Name, ralbelixOrderData.OrderStub);
                        return true;
                    }
                    // Any other service type throws. The catch reports the error to the service,
                    // and CreateDelivery then aborts the order.
                    default:
                    {
                        throw new Exception("The order type for the ralbelix must be 'DeliveryByCourier' or 'DeliveryByClient'");
                    }
                }
            }
            catch (Exception e)
            {
                SendBraratroOrderError(e.Message, order);
                errorMessage = e.Message;
                PluginContext.Log.Error(e.Message,e);
                // Logs the raw address text next to the error, so a failed order can be traced to
                // its input.
                PluginContext.Log.Error(order.DeliveryData.Adress.Adress ?? "");
                return false;
            }
        }

        /// <summary>
        /// Splits the free-text address on commas, picks a house number, then finds the street
        /// whose name is the rest of the parts, creating it when the search finds nothing. A new
        /// street is submitted at once in its own edit session, so it stays even if the order fails
        /// later.
        /// </summary>
        private static bool TryAddStreetRalbelixOrder(ICredentials credentials, RalbelixOrderDTO order, out Resto.Front.Api.Data.Brd.AddressDto addressDto)
        {
            addressDto = new Resto.Front.Api.Data.Brd.AddressDto();

            try
            {
                // Example with a city that does not match: "X, Main st, 12b" splits into "X", "
                // Main st" and " 12b". Split does not trim, so parts keep their leading spaces.
                var fullStreetAdressArray = order.DeliveryData.Adress.Adress.Split(',');
                
                // A non-empty House field wins. Otherwise the first part of 6 or fewer chars that
                // has a digit is used, such as " 12b", space included. First throws when no part
                // qualifies, which makes the method return false.
                var takeHouse = order?.DeliveryData.Adress?.House?.Count() > 0
                    ? order?.DeliveryData.Adress?.House
                    : fullStreetAdressArray
                        .Where(part => !part.Contains("Россия") && !part.Contains(Settings.Default.City) && part.Count() <= 6 &&
                                      part.Any(char.IsDigit)).ToList().First();

                addressDto = new Resto.Front.Api.Data.Brd.AddressDto
                {
                    StreetId = order?.DeliveryData.Adress?.StreetId ?? Guid.Empty,
                    RegionId = order?.DeliveryData.Adress?.RegionId ?? Guid.Empty,
                    House = takeHouse,
                    Building = order?.DeliveryData.Adress?.Building,
                    Flat = order?.DeliveryData.Adress?.Flat,
                    Floor = order?.DeliveryData.Adress?.Floor,
                    Entrance = order?.DeliveryData.Adress?.Entrance
                };

                // Street candidates: parts longer than 3 chars that are not all digits and not the
                // house. They are joined back with ", " to form the name that is searched for.
                var takeStreet = fullStreetAdressArray.Where(
                    part => !part.Contains("Россия") && !part.Contains(Settings.Default.City) && part.Count() > 3 &&
                    part.All(char.IsDigit) == false && part.Trim() != takeHouse.Trim())
                    .ToList();
                
                // Searches street names by words, using the joined candidate text.
                var streets = PluginContext.Operations.SearchStreets(string.Join(", ", takeStreet.ToArray()), SearchType.Words, StreetFields.Name);

                // When no street matches, one is created under the joined name and submitted right
                // away with the same credentials.
                if (streets.Count < 1)
                {
                    var session = PluginContext.Operations.CreateEditSession();
                    session.CreateStreet(string.Join(", ", takeStreet.ToArray()));
                    PluginContext.Operations.SubmitChanges(credentials, session);
                }

                // The second search must contain an exact, case-insensitive, trimmed name match.
                // If none matches, FirstOrDefault gives null, .Id throws, and the method returns
                // false. This overwrites any StreetId taken from the request.
                addressDto.StreetId = PluginContext.Operations.SearchStreets(string.Join(", ", takeStreet.ToArray()), SearchType.Words, StreetFields.Name).ToList()
                        .FirstOrDefault(street => street.Name.ToLower().Trim() == string.Join(", ", takeStreet.ToArray()).ToLower().Trim())
                        .Id;

                return true;
            }
            catch(Exception e)
            {
                SendBraratroOrderError(e.Message, order);
                PluginContext.Log.Error(e.Message, e);
                PluginContext.Log.Error(order.DeliveryData.Adress.Adress ?? "");
                return false;
            }
        }

        /// <summary>
        /// Unlike gifts, a BaseItemId that is not a Guid makes Guid.Parse throw, which aborts the
        /// whole order. An unknown product throws as well.
        /// </summary>
        private static void CreateOrderItem(Dish item, IEditSession session, RalbelixStubOrder ralbelixOrderData)
        {
            IProduct prod = PluginContext.Operations.TryGetProductById(Guid.Parse(item.BaseItemId)) ??
                            throw new Exception("Product with ID " + item.BaseItemId + " not found.");
            IProductSize prodSize = item.Size.HasValue ? PluginContext.Operations.TryGetProductSizeById(item.Size.Value) : null;
            PluginContext.Log.Info(string.Format("Adding {0} of count {1}", prod.Name, item.Amount));

            if (prod.Template == null)
            {

                // No price is passed, so the item gets the front's own price.
                INewOrderProductItemStub orderProd = session.AddOrderProductItem(item.Amount,
                    prod, ralbelixOrderData.OrderStub, ralbelixOrderData.OrderGuestItemStub, prodSize);

                FillOrderItemModifiers(item, session, ralbelixOrderData.OrderStub, orderProd);
                return;
            }
            INewOrderCompoundItemStub compundItem =
                session.AddOrderCompoundItem(prod, ralbelixOrderData.OrderStub, ralbelixOrderData.OrderGuestItemStub, prodSize);
            INewOrderCompoundItemComponentStub componentItem = session.AddPrimaryComponent(prod, ralbelixOrderData.OrderStub, compundItem);
            session.ChangeOrderCookingItemAmount(item.Amount, compundItem, ralbelixOrderData.OrderStub);
            PluginContext.Log.Info("And it is compound: " + prod.Template.Name);
            FillOrderItemModifiers(item, prod, session, componentItem, ralbelixOrderData.OrderStub, compundItem);
        }

        /// <summary>
        /// Builds a combo: it checks the groups, the metadata and the amounts, adds the package
        /// product itself when the main course id parses, adds one item per group, then links all
        /// the stubs through AddOrderCombo.
        /// </summary>
        private static void CreateOrderItemPackage(Package package, IEditSession session, RalbelixStubOrder ralbelixOrderData)
        {
            var packProd = PluginContext.Operations.TryGetProductById(package.BaseItemId) ?? throw new Exception($"Product with ID {package.BaseItemId} not found.");
            if (package.Groups.Count == 0)
            {
                throw new Exception($"No groups were provided for package {package.BaseItemId}.");
            }

            if (package.Meta == null)
            {
                throw new Exception($"No metadata was provided for package {package.BaseItemId}.");
            }

            // All group dishes must share one amount: 2, 2, 2 passes, 2, 1 throws. Each item is
            // then added with package.Amount, not with that shared dish amount.
            var firstItemAmount = package.Groups.First().Dish.Amount;
            var sameAmount = package.Groups.ToList().TrueForAll(i => i.Dish.Amount.Equals(firstItemAmount));
            if (!sameAmount)
            {
                throw new Exception($"Different amount were procided for package {package.BaseItemId} groups.");
            }
            PluginContext.Log.Info($"Adding package: {packProd.Name} of amount {firstItemAmount}.");

            var packGroupItemStubs = new Dictionary<Guid, IOrderCookingItemStub>();
            // If MainCourseId parses as a Guid, the package product is added as an item with no
            // size and keyed by that id in the combo map.
            var mainGroupId = package.Meta.MainCourseId.ToString();
            if (Guid.TryParse(mainGroupId, out var mainCourseId))
            {
                var mainItem = session.AddOrderProductItem(package.Amount, packProd, ralbelixOrderData.OrderStub, ralbelixOrderData.OrderGuestItemStub, null);
                packGroupItemStubs.Add(mainCourseId, mainItem);
            }

            // Each group's item is keyed by the group id. Dictionary.Add throws if a group id
            // repeats an existing key.
            foreach (var item in package.Groups)
            {
                var prod = PluginContext.Operations.TryGetProductById(Guid.Parse(item.Dish.BaseItemId));
                var prodSize = item.Dish.Size.HasValue ? PluginContext.Operations.TryGetProductSizeById(item.Dish.Size.Value) : null;
                if (prod.Template == null)
                {
                    var orderProd = session.AddOrderProductItem(package.Amount, prod, ralbelixOrderData.OrderStub, ralbelixOrderData.OrderGuestItemStub, prodSize);

                    FillOrderItemModifiers(item.Dish, session, ralbelixOrderData.OrderStub, orderProd);
                    packGroupItemStubs.Add(item.Id, orderProd);
                    continue;
                }

                INewOrderCompoundItemStub compundItem = session.AddOrderCompoundItem(prod, ralbelixOrderData.OrderStub, ralbelixOrderData.OrderGuestItemStub, prodSize);
                INewOrderCompoundItemComponentStub componentItem = session.AddPrimaryComponent(prod, ralbelixOrderData.OrderStub, compundItem);
                session.ChangeOrderCookingItemAmount(package.Amount, compundItem, ralbelixOrderData.OrderStub);
                PluginContext.Log.Info("And it is compound: " + prod.Template.Name);
                FillOrderItemModifiers(item.Dish, prod, session, componentItem, ralbelixOrderData.OrderStub, compundItem);
                packGroupItemStubs.Add(item.Id, compundItem);
            }

            var dealId = Guid.NewGuid();
            var actionId = package.Meta.SourceActionId.ToString();
            Guid.TryParse(actionId, out dealId);
            // A null price leaves 1. A price that fails to parse under the current culture leaves
            // 0.
            decimal tryGetPrice = 1;
            if (package.Meta.Price != null)
            {
                decimal.TryParse(package.Meta.Price, out tryGetPrice);
            }
            // A new combo id is created on every call. The combo takes the package product's name,
            // the parsed price, and the stub map keyed by group or main course id.
            session.AddOrderCombo(Guid.NewGuid(), packProd.Name, int.Parse(package.Amount.ToString()), tryGetPrice,
                dealId, Guid.Parse("fe470000-906b-0025-390a-08d858922996"), packGroupItemStubs, ralbelixOrderData.OrderStub, ralbelixOrderData.OrderGuestItemStub);
        }


        /// <summary>
        /// Used for plain products. Every modifier must exist: a missing modifier product or group
        /// is logged and throws, which aborts the order. The cast to int drops any fraction of the
        /// amount.
        /// </summary>
        private static void FillOrderItemModifiers(Dish item, IEditSession session, INewOrderStub orderStub, IOrderProductItemStub productStub)
        {
            foreach (var mod in item.SimpleModifiers)
            {
                var modifierProduct = PluginContext.Operations.TryGetProductById(mod.ProductId);
                if (modifierProduct == null)
                {
                    string errText = string.Format("Modifier with ID {0} not found.", mod.ProductId);
                    PluginContext.Log.Error(errText);
                    throw new Exception(errText);
                }

                session.AddOrderModifierItem((int)mod.Amount, modifierProduct, null, orderStub, productStub);
            }

            // Group modifiers also resolve their group from GroupId, and the group is attached to
            // the added modifier.
            foreach (var groupMod in item.GroupModifiers)
            {
                var modifierProduct = PluginContext.Operations.TryGetProductById(groupMod.ProductId);
                if (modifierProduct == null)
                {
                    string errText = string.Format("Modifier with ID {0} not found.", groupMod.ProductId);
                    PluginContext.Log.Error(errText);
                    throw new Exception(errText);
                }

                var group = PluginContext.Operations.TryGetProductGroupById(groupMod.GroupId);
                if (group == null)
                {
                    string errText = string.Format("Modifier group with ID {0} not found.", groupMod.GroupId);
                    PluginContext.Log.Error(errText);
                    throw new Exception(errText);
                }

                session.AddOrderModifierItem((int)groupMod.Amount, modifierProduct, group, orderStub, productStub);
            }
        }

        /// <summary>
        /// Used for compound items, and unlike the overload above it never throws for an unknown
        /// modifier. It only adds a modifier that appears in the product's lists for PriceCategory,
        /// and skips everything else after a log line.
        /// </summary>
        private static void FillOrderItemModifiers(Dish item, IProduct product, IEditSession session, INewOrderCompoundItemComponentStub primaryComponent, INewOrderStub orderStub, INewOrderCompoundItemStub cookingItemCompound)
        {
            foreach (var mod in item.SimpleModifiers)
            {
                var modifierProduct = PluginContext.Operations.TryGetProductById(mod.ProductId);

                //Get simple modifier product
                var productSimpleModifiers = product.GetSimpleModifiers(PriceCategory).ToList();
                List<ISimpleModifier> splittableSimpleModifiers = new List<ISimpleModifier>();
                if (product.Template != null)
                {
                    //from Template
                    productSimpleModifiers.AddRange(PluginContext.Operations.GetCommonSimpleModifiers(product.Template, PriceCategory));
                    splittableSimpleModifiers.AddRange(PluginContext.Operations.GetSplittableSimpleModifiers(product.Template, PriceCategory));
                }

                // The product and common list is checked first, so a modifier found in both lists
                // goes on the compound item and never on the primary component.
                if (product != null && primaryComponent != null && modifierProduct != null &&
                    productSimpleModifiers.Any(m => m.Product.Id == modifierProduct.Id))
                {
                    PluginContext.Log.Info($"Trying to add {product.Name} | Mod Id: {mod.ProductId} | of count {mod.Amount}.");
                    session.AddOrderModifierItem(mod.Amount, modifierProduct, null, orderStub, cookingItemCompound);
                }
                else if (product != null && primaryComponent != null && modifierProduct != null &&
                    splittableSimpleModifiers.Any(m => m.Product.Id == modifierProduct.Id))
                {
                    PluginContext.Log.Info($"Trying to add {product.Name} | Mod Id: {mod.ProductId} | of count {mod.Amount}.");
                    // Splittable modifiers go on the primary component instead of the compound
                    // item.
                    session.AddOrderModifierItem(mod.Amount, modifierProduct, null, orderStub, primaryComponent);

                }
                else
                {
                    // Nothing is added to the order in this case. The modifier is only written to
                    // the log.
                    PluginContext.Log.Info($"No modifier found, trying to add Mod Id: {mod.ProductId} of count {mod.Amount}. Adding modifier name as comment...");
                }
            }

            foreach (var groupMod in item.GroupModifiers)
            {
                var modifierProduct = PluginContext.Operations.TryGetProductById(groupMod.ProductId);

                //Get group modifier product
                var productGroupModifiers = product.GetGroupModifiers(PriceCategory).ToList();
                List<IGroupModifier> splittableGroupModifiers = new List<IGroupModifier>();
                if (product.Template != null)
                {
                    //from Template
                    productGroupModifiers.AddRange(PluginContext.Operations.GetCommonGroupModifiers(product.Template, PriceCategory));
                    splittableGroupModifiers.AddRange(PluginContext.Operations.GetSplittableGroupModifiers(product.Template, PriceCategory));
                }

                if (product != null && primaryComponent != null && modifierProduct != null &&
                    productGroupModifiers.Any(m => m.Items.Any(cm => cm.Product.Id == modifierProduct.Id)))
                {
                    PluginContext.Log.Info($"Trying to add {product.Name} | Mod Id: {groupMod.ProductId} | of count {groupMod.Amount}.");
                    // The group passed in is the modifier product's parent from TryGetParent, not
                    // the GroupId given in the request.
                    session.AddOrderModifierItem(groupMod.Amount, modifierProduct, modifierProduct.TryGetParent(), orderStub, cookingItemCompound);
                }
                else if (product != null && primaryComponent != null && modifierProduct != null && splittableGroupModifiers.Any(m =>
                   m.Items.Any(cm => cm.Product.Id == modifierProduct.Id)))
                {
                    PluginContext.Log.Info($"Trying to add {product.Name} | Mod Id: {groupMod.ProductId} | of count {groupMod.Amount}.");
                    // Same as the branch above, except that the modifier is attached to the
                    // primary component.
                    session.AddOrderModifierItem(groupMod.Amount, modifierProduct, modifierProduct.TryGetParent(), orderStub, primaryComponent);
                }
                else
                {
                    PluginContext.Log.Info($"No modifier found, trying to add Mod Id: {groupMod.ProductId} of count {groupMod.Amount}. Adding modifier name as comment...");
                }
            }
        }

        #endregion
    }
}
