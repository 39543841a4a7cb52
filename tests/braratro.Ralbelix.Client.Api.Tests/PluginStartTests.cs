/*
 * Starting a TestFront loads the plug-in. One test checks what the plug-in registered with the
 * front: its payment processor, its button, and the delivery caches it fills from existing orders.
 * Disposing the plug-in removes the button and its notification subscriptions. The other test
 * shows that an empty MarketingSourcerId only raises an error message while loading carries on.
 */
using System.Linq;
using braratro.Ralbelix.Client.Api.Timers;
using Resto.Front.Api.Data.Orders;
using Xunit;

namespace braratro.Ralbelix.Client.Api.Tests
{
    /// <summary>
    /// The plug-in's start and stop as the front creates and disposes it.
    /// </summary>
    public class PluginStartTests
    {
        [Fact]
        public void StartRegistersTracksAndDisposeEndsIt()
        {
            using (var front = new TestFront())
            {
                var operations = front.Host.Operations;
                Assert.Equal("ralbelix", operations.PaymentProcessors.Single().PaymentSystemKey);
                Assert.Equal("Ralbelix: Обновить каталог", operations.Buttons.Single().Caption);
                Assert.Empty(operations.ErrorMessages);
                // OrdersCache maps the service's order id to the front delivery number.
                // StatusCache holds that delivery's current status.
                Assert.Equal("101", OrderService.OrdersCache["R-0999"]);
                Assert.Equal(DeliveryStatus.Cooking, OrderService.StatusCache["101"]);
                // Delivery 102 is not linked to a service order, so it is not cached.
                Assert.DoesNotContain("102", OrderService.OrdersCache.Values);
                Assert.Contains("MarketingSource: \"Ralbelix\"", front.Log);
                Assert.Contains("was successfully registered", front.Log);

                front.Host.Plugins.Single().Dispose();

                Assert.Empty(operations.Buttons);
                Assert.False(front.Host.Notifications.HasObservers);
            }
        }

        [Fact]
        public void EmptyMarketingSourceWarnsAndLoadingGoesOn()
        {
            using (var front = new TestFront(marketingSourcerId: ""))
            {
                // The missing setting is reported, and the processor and button are still
                // registered.
                Assert.Contains(front.Host.ErrorMessages, m => m.Contains("MarketingSourcerId"));
                Assert.Single(front.Host.Operations.PaymentProcessors);
                Assert.Single(front.Host.Operations.Buttons);
            }
        }
    }
}
