/*
 * Each test drives a TestFront, a front host with a replacement server, by queueing an incoming
 * order and letting OrderService poll it in. The test starts that poll through InitTimer, then
 * reads the lines the server logged for that order as its event trail. Queue builds the order JSON
 * from small fragment builders, and Import waits until the order is accepted and the plug-in has
 * cached the delivery's status. Polling and status reports run in the background, so every check
 * goes through Until, which retries a condition for up to 10 seconds. Events strips ids and
 * counters so that whole sequences can be compared literally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using braratro.Ralbelix.Client.Api.Timers;
using FrontRunner;
using Xunit;

namespace braratro.Ralbelix.Client.Api.Tests
{
    /// <summary>
    /// Incoming orders queued on the replacement server become front deliveries on
    /// OrderService's poll, and the plug-in's handler reports their status changes. Each order gets
    /// its own id, since OrderService skips an id it has handled for the life of the process.
    /// </summary>
    public class DeliveryTests
    {
        /// <summary>
        /// P takes a two-character suffix from Dish, Mod and Package to form a full product id.
        /// Courier, Pickup and Hall each complete the order-type id that Queue writes. The test at
        /// 120 shows that the Hall type is refused.
        /// </summary>
        private const string P = "b1000000-0000-0000-0000-0000000000", Courier = "1", Pickup = "2", Hall = "3";

        [Fact]
        public void PolledOrderBecomesAcceptedDelivery()
        {
            using (var front = Start())
            {
                // The queued order has two dishes with simple and group modifiers and a package of
                // two groups. Dish 17 is passed as the gift. The extra fields add a 50 discount, a
                // comment and an expected time, and the payment of 62000 is in minor units.
                var id = Queue(front, Courier, "Россия, Москва, Тверская, 12", Pay("3", 62000, true),
                    Dish("03", Mod("20"), GroupMod("22")) + "," + Dish("04", Mod("20") + "," + Mod("21"), GroupMod("22")),
                    Package(1, 1), Dish("17"), ",\"discountSum\":50,\"comment\":\"Звонить\",\"expectedTime\":\"2030-06-01T18:30:00\"");
                var d = Import(front, id);

                // These two events open the trail of every accepted order, which is why the status
                // tests drop them with Skip(2).
                Assert.Equal(new[] { "setOrderProcessed", "changeStatus Ralbelix|OrderAccepted" }, Events(front, id));
                Assert.Equal("Тест 79005559999", d.Client.Name + " " + d.Phone);
                Assert.Equal("Тверская 12", d.Address.StreetName + " " + d.Address.House.Trim());
                var items = d.Items.OfType<OrderItem>().ToList();
                // The six items are the two dishes, the package base with its two group dishes,
                // and the gift last. Group modifier 22 shows up as the "#"-prefixed name next to
                // the simple one.
                Assert.Equal(new[] { "Четыре сыра: Сыр #Кетчуп", "Пицца #Конструктор: Сыр", "Комбо обед: ", "Суп дня: ", "Кола 0.5: ", "Чизкейк: " },
                    items.Select(i => i.Product.Name + ": " + string.Join(" ", i.Modifiers.Select(m => m.Product.Name))));
                // The second dish imports as the one compound item, and its primary component
                // carries modifiers that the item's own list does not.
                Assert.Equal(new[] { "#Без лука", "#Кетчуп" }, items.OfType<OrderCompoundItem>().Single().PrimaryComponent.Modifiers.Select(m => m.Product.Name));
                // The gift is the last item and comes in at price 0.
                Assert.Equal(0m, items.Last().ItemPrice);
                // The package becomes one combo of three items: the base plus one dish per group.
                Assert.Equal(3, d.Combos.Single().Items.Count);
                // 62000 minor units turn into 620 on the card payment, which stays processed
                // because it was sent as paid.
                Assert.Equal(("Карта", 620m, true), d.Payments.Select(p => (p.PaymentType.Name, p.Sum, p.IsProcessed)).Single());
                var discount = (DiscountItem) d.Discounts.Single();
                Assert.Equal("Ralbelix 50", discount.DiscountType.Name + " " + discount.Sum);
                // The comment gets the "Ralbelix: " prefix and then the order id on a separate
                // line.
                Assert.Equal($"Ralbelix: Звонить \n orderId : {id}", d.Comment);
                Assert.Equal(id, d.CustomApiData);
                Assert.Equal("Ralbelix", d.MarketingSource.Name);
                Assert.Equal(new DateTime(2030, 6, 1, 18, 30, 0), d.ExpectedDeliverTime);
            }
        }

        [Fact]
        public void StatusChangesOfImportedDeliveryAreReported()
        {
            using (var front = Start())
            {
                var n = ImportSimple(front, out var id);

                // Each command changes the delivery's status in turn, and the plug-in's handler
                // reports every change to the server.
                front.Run($"status {n} Cooking", $"status {n} Delivered", $"status {n} Closed");

                Assert.True(Until(() => Events(front, id).Contains("changeStatus Ralbelix|OrderClosed")));
                // setPaid is logged between Delivered and Closed, so closing also marks the order
                // paid.
                Assert.Equal(new[] { "changeStatus Ralbelix|OrderCooking", "changeStatus Ralbelix|OrderDelivered", "setPaid", "changeStatus Ralbelix|OrderClosed" },
                    Events(front, id).Skip(2));
            }
        }

        [Fact]
        public void AddressStreetAndHouseComeFromTheTextOrThePlaceholderIsUsed()
        {
            using (var front = Start())
            {
                // Садовая is not yet in the store. The test at 77 shows the import creates the
                // street instead of failing.
                var unknown = Queue(front, Courier, "Россия, Москва, Садовая, 7", Pay("3", 100, true), Dish("01"));
                // The text has no comma-separated street and house, so the address cannot be
                // parsed.
                var unparsed = Queue(front, Courier, "у фонтана", Pay("3", 100, true), Dish("01"));
                // A lettered house number must pass through whole as "12а".
                var lettered = Queue(front, Courier, "Россия, Москва, Тверская, 12а", Pay("3", 100, true), Dish("01"));

                var created = Import(front, unknown).Address;
                Assert.Equal("Садовая 7", created.StreetName + " " + created.House.Trim());
                Assert.Contains(front.Host.Store.Streets, s => s.Name == "Садовая");
                var house = Import(front, lettered).Address;
                Assert.Equal("Тверская 12а", house.StreetName + " " + house.House.Trim());

                var placeholder = Import(front, unparsed);
                // An address that cannot be parsed falls back to this fixed street id with house
                // "1". The raw text moves into the comment, and the server gets an order error.
                Assert.Equal(Guid.Parse("f8aaf1ec-8f46-907f-9357-e4c27bab5f78"), placeholder.Address.StreetId);
                Assert.Equal("1", placeholder.Address.House);
                Assert.Contains("Address: у фонтана", placeholder.Comment);
                Assert.Contains(front.Server.Lines, l => l.StartsWith($"sendBraratroOrderError order={unparsed} "));
            }
        }

        [Fact]
        public void PackageWithGroupsOfDifferentAmountsIsRefused()
        {
            using (var front = Start())
            {
                // Package(1, 2) gives the soup group amount 1 and the cola group amount 2. That
                // mismatch is what gets the order refused.
                var id = Queue(front, Pickup, "", Pay("2", 100, false), packages: Package(1, 2));
                // Import is not used here because it waits for acceptance, so the poll is started
                // directly.
                OrderService.InitTimer();

                Assert.True(Until(() => Events(front, id).Any()));
                // Single() proves the refusal is the only event: there is no setOrderProcessed and
                // no acceptance before it.
                Assert.StartsWith("sendBraratroOrderError error=Different amount", Events(front, id).Single());
                Assert.DoesNotContain(front.Host.Store.DeliveryOrders, d => d.CustomApiData == id);
            }
        }

        [Fact]
        public void PaymentsAreInMinorUnitsUnpaidAsZeroAndTypelessAsRalbelix()
        {
            using (var front = Start())
            {
                // All three payments are in minor units. The card payment of 12550 is paid. The
                // cash payment of 30000 is unpaid. The third has no type at all.
                var id = Queue(front, Pickup, "", Pay("3", 12550, true) + "," + Pay("2", 30000, false) + "," + Pay(null, 5000, true), Dish("01"));

                // 12550 becomes 125.5. The unpaid cash payment becomes 0. The typeless payment
                // falls back to the "Ralbelix" type at 50, and it is not processed even though it
                // was sent as paid.
                Assert.Equal(new[] { ("Карта", 125.5m, true), ("Наличные", 0m, false), ("Ralbelix", 50m, false) },
                    Import(front, id).Payments.Select(p => (p.PaymentType.Name, p.Sum, p.IsProcessed)));
            }
        }

        [Fact]
        public void FailedOrderIsReportedAndNotRetried()
        {
            using (var front = Start())
            {
                // The Hall order type makes delivery creation fail, which the server records as
                // two error reports.
                var id = Queue(front, Hall, "", Pay("2", 100, false), Dish("01"));
                OrderService.InitTimer();
                Assert.True(Until(() => Events(front, id).Contains("sendBraratroOrderError error=Create Order Exception")));
                Assert.Contains("sendBraratroOrderError error=The order type for the ralbelix must be 'DeliveryByCourier' or 'DeliveryByClient'", Events(front, id));
                // The report count is captured so the test can check below that a later poll adds
                // none.
                var reports = Events(front, id).Count;

                // The test starts a further poll, waits for its line, and then allows 500 ms for
                // any handling to show up.
                var polls = front.CountLines("getBraratroOrders");
                OrderService.InitTimer();
                Assert.True(Until(() => front.CountLines("getBraratroOrders") > polls));
                Thread.Sleep(500);

                // The later poll still lists the id, so the server offered the order again. The
                // unchanged report count shows that OrderService passed over it.
                Assert.Contains(id, front.Server.Lines.Last(l => l.StartsWith("getBraratroOrders")));
                Assert.Equal(reports, Events(front, id).Count);
                Assert.DoesNotContain(front.Host.Store.DeliveryOrders, d => d.CustomApiData == id);
            }
        }

        [Fact]
        public void LowerOrEqualStatusAndForeignDeliveryAreIgnored()
        {
            using (var front = Start())
            {
                var n = ImportSimple(front, out var id);

                // Cooking after Shipped is a lower status and the second Shipped is an equal one.
                // Delivery 102 is not one the plug-in imported, so none of these three changes may
                // be reported.
                front.Run($"status {n} Shipped", $"status {n} Cooking", $"status {n} Shipped", "status 102 Cooking", $"status {n} Delivered");

                Assert.True(Until(() => Events(front, id).Contains("changeStatus Ralbelix|OrderDelivered")));
                Assert.Equal(new[] { "changeStatus Ralbelix|OrderShipped", "changeStatus Ralbelix|OrderDelivered" }, Events(front, id).Skip(2));
                // Events strips "front=", so this check searches the raw lines for the foreign
                // delivery number.
                Assert.DoesNotContain(front.Server.Lines, l => l.Contains("front=102"));
            }
        }

        [Fact]
        public void CookedItemsGiveReadyToShipAndCancelledCallsCancelOrder()
        {
            using (var front = Start())
            {
                var n = ImportSimple(front, out var id);

                // Marking the items cooked reports ReadyToShip. The Cooking change that follows is
                // lower and is dropped. Cancelled first calls cancelOrder and then reports the
                // status.
                front.Run($"cooked {n}", $"status {n} Cooking", $"status {n} Cancelled");

                Assert.True(Until(() => Events(front, id).Contains("changeStatus Ralbelix|OrderCancelled")));
                Assert.Equal(new[] { "changeStatus Ralbelix|OrderReadyToShip", "cancelOrder", "changeStatus Ralbelix|OrderCancelled" }, Events(front, id).Skip(2));
            }
        }

        /// <summary>A front whose start-up poll has fetched, so a queued order is only seen by the next poll.</summary>
        private static TestFront Start()
        {
            var front = new TestFront();
            // The test waits for the first poll line. Otherwise the start-up poll could pick up an
            // order that a test expects to see only on its own poll.
            Assert.True(Until(() => front.CountLines("getBraratroOrders") > 0));
            return front;
        }

        private static string Queue(TestFront front, string type, string address, string payments, string dishes = "", string packages = "", string gifts = "", string extra = "")
        {
            // A fresh "T-" plus 32 hex digits for every call keeps orders apart across tests that
            // share one process.
            var id = "T-" + Guid.NewGuid().ToString("N");
            // Doubled braces are literal braces in the interpolated strings. extra is spliced
            // directly after the payments array inside deliveryData, so it has to begin with a
            // comma.
            front.Server.AddIncomingOrder($"{{\"deliveryData\":{{\"id\":\"{id}\",\"orderTypeId\":\"f1000000-0000-0000-0000-00000000000{type}\"," +
                $"\"clientInfo\":{{\"name\":\"Тест\",\"phone\":\"79005559999\"}},\"address\":{{\"address\":\"{address}\"}},\"payments\":[{payments}]{extra}}}," +
                $"\"basketContent\":{{\"dishes\":[{dishes}],\"packages\":[{packages}],\"gifts\":[{gifts}]}}}}");
            return id;
        }

        private static int ImportSimple(TestFront front, out string id) =>
            Import(front, id = Queue(front, Pickup, "", Pay("2", 45000, false), Dish("01"))).DeliveryId;

        /// <summary>Polls, unless a poll has taken the order already, and waits for the order's acceptance.</summary>
        private static DeliveryOrder Import(TestFront front, string id)
        {
            // If a logged poll already carries the id, the order has been fetched, and starting
            // another poll is not needed.
            if (!front.Server.Lines.Any(l => l.StartsWith("getBraratroOrders") && l.Contains(id)))
                OrderService.InitTimer();
            Assert.True(Until(() => Events(front, id).Contains("changeStatus Ralbelix|OrderAccepted")));
            // Single() also asserts that exactly one delivery holds the order id as its
            // CustomApiData.
            var delivery = front.Host.Store.DeliveryOrders.Single(d => d.CustomApiData == id);
            // The plug-in records the status just after the service answered OrderAccepted.
            Assert.True(Until(() => OrderService.StatusCache.ContainsKey(delivery.DeliveryId.ToString())));
            return delivery;
        }

        /// <summary>What the server did for the order, without ids and counters.</summary>
        private static List<string> Events(TestFront front, string id) =>
            front.Server.Lines.Where(l => l.Contains($" order={id} ")).Select(l => Regex.Replace(l, @" (order|front|events)=\S+", "")).ToList();

        private static bool Until(Func<bool> done)
        {
            // The condition is checked every 50 ms until it holds or 10 seconds pass. The final
            // call to done() lets a condition that is met right at the deadline still count.
            for (var end = DateTime.Now.AddSeconds(10); !done() && DateTime.Now < end;)
                Thread.Sleep(50);
            return done();
        }

        private static string Dish(string id, string mods = "", string groupMods = "", int amount = 1) =>
            $"{{\"amount\":{amount},\"baseItemId\":\"{P}{id}\",\"simpleModifiers\":[{mods}],\"groupModifiers\":[{groupMods}]}}";

        private static string Mod(string id) => $"{{\"amount\":1,\"productId\":\"{P}{id}\"}}";

        /// <summary>
        /// Every group modifier names the same fixed group id, next to the product it selects.
        /// </summary>
        private static string GroupMod(string id) => $"{{\"amount\":1,\"groupId\":\"c1000000-0000-0000-0000-000000000005\",\"productId\":\"{P}{id}\"}}";

        private static string Pay(string type, long amount, bool paid) =>
            $"{{\"paymentTypeId\":{(type == null ? "null" : $"\"a1000000-0000-0000-0000-00000000000{type}\"")},\"amount\":{amount},\"paid\":{(paid ? "true" : "false")}}}";

        private static string Package(int soupAmount, int colaAmount) =>
            $"{{\"amount\":1,\"baseItemId\":\"{P}18\",\"meta\":{{\"mainCourseId\":\"9d000000-0000-0000-0000-000000000001\",\"price\":\"700\"}},\"groups\":[" +
            $"{{\"id\":\"9d000000-0000-0000-0000-000000000011\",\"dish\":{Dish("19", amount: soupAmount)}}},{{\"id\":\"9d000000-0000-0000-0000-000000000012\",\"dish\":{Dish("09", amount: colaAmount)}}}]}}";
    }
}
