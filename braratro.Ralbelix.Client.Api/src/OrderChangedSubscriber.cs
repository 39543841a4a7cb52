/*
 * Sends loyalty credits and marketing rewards to a remote service when POS orders close. When an
 * order closes, the queued coin credits are retried first. Then the order's id is looked up in the
 * actions cache, and if it is found the entry is removed and one gift, action, recurrent or
 * contest call is made according to its type. Opening and closing a session also retry the credit
 * queue, and closing then empties both caches. The three notification subscriptions share one
 * composite disposable, which Dispose releases.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace braratro.Ralbelix.Client.Api
{
    using Resto.Front.Api;
    using Resto.Front.Api.UI;

    using braratro.Ralbelix.Client.Api.WebApiClient;
    using braratro.Ralbelix.Client.Api.Cache;
    using braratro.Ralbelix.Client.Api.Cache.Models;
    using braratro.Ralbelix.Client.Api.Properties;

    using Resto.Front.Api.Data.Common;
    using Resto.Front.Api.Data.Orders;

    public class OrderChangedSubscriber : IDisposable
    {
        /// <summary>
        /// Holds all three notification subscriptions so that one Dispose ends them together.
        /// </summary>
        private readonly CompositeDisposable _subscriptions;
        private readonly RalbelixPosWebApi _ralbelixPosWebApi;
        private readonly SerializableCache<ModelRalbelixAddCoins> _cacheRalbelixAddCoinsOffline;
        private readonly SerializableCache<ModelRalbelixActions> _cacheRalbelixActions;
        /// <summary>
        /// Set to 120 in the constructor. Each retry pass counts as one attempt, so an entry
        /// survives 119 failed passes and is dropped on the 120th failure.
        /// </summary>
        private readonly int _maxAttemptsAddCoins;

        public OrderChangedSubscriber(SerializableCache<ModelRalbelixAddCoins> cacheRalbelixAddCoinsOffline, SerializableCache<ModelRalbelixActions> cacheRalbelixActions)
        {
            _cacheRalbelixAddCoinsOffline = cacheRalbelixAddCoinsOffline;
            _cacheRalbelixActions = cacheRalbelixActions;
            _maxAttemptsAddCoins = 120;
            _subscriptions = new CompositeDisposable();
            _ralbelixPosWebApi = new RalbelixPosWebApi(Settings.Default.ApiKey);

            // Only changes whose order status is Closed reach OnOrderClosed; every other status
            // change is filtered out here.
            var subscribeOrderChanged = PluginContext.Notifications.OrderChanged
                                                     .Where(o => o.Entity.Status == OrderStatus.Closed)
                                                     .Subscribe(OnOrderClosed);

            var subscribeCafeSessionOpening = PluginContext.Notifications.CafeSessionOpening.Subscribe(HandlerCafeSessionOpening);
            var subscribeCafeSessionClosing = PluginContext.Notifications.CafeSessionClosing.Subscribe(HandlerCafeSessionClosing);

            _subscriptions.Add(subscribeOrderChanged);
            _subscriptions.Add(subscribeCafeSessionOpening);
            _subscriptions.Add(subscribeCafeSessionClosing);
        }

        private void HandlerCafeSessionClosing((IReceiptPrinter receiptPrinter, IViewManager viewManager) tuple)
        {
            // Pending credits get one more send before both caches are cleared, so only what
            // still fails at session close is discarded.
            AddCoinsHandler();

            _cacheRalbelixAddCoinsOffline.Clear();
            _cacheRalbelixActions.Clear();
        }

        private void HandlerCafeSessionOpening((IReceiptPrinter receiptPrinter, IViewManager viewManager) tuple)
        {
            AddCoinsHandler();
        }

        private void OnOrderClosed(EntityChangedEventArgs<IOrder> order)
        {
            AddCoinsHandler();

            // An order with no cached marketing entry gets only the credit retry above.
            if (!_cacheRalbelixActions.TryGetById(order.Entity.Id, out ModelRalbelixActions actionsData))
                return;

            // The entry is removed before the remote call, so a reward that fails is logged but
            // never queued again.
            _cacheRalbelixActions.Delete(order.Entity.Id);

            if (actionsData.Type == Enums.EClientMarketingType.Presents)
            {
                var giveOutGiftResponse = _ralbelixPosWebApi.GiveOutGift(actionsData.PhoneNumber, actionsData.Id, Settings.Default.Pin);

                if (giveOutGiftResponse.Status == false)
                    PluginContext.Log.Error($"To the client \"{actionsData.PhoneNumber}\" the gift could not be issued.");

                return;
            }

            // Stays false for any type other than the three checked below, and that case logs the
            // participation error.
            var status = false;

            if (actionsData.Type == Enums.EClientMarketingType.Actions)
                status = _ralbelixPosWebApi.GiveAction(actionsData.PhoneNumber, actionsData.Id, Settings.Default.Pin).Status;
            if (actionsData.Type == Enums.EClientMarketingType.Recurrents)
                status = _ralbelixPosWebApi.GiveRecurrent(actionsData.PhoneNumber, actionsData.Id, Settings.Default.Pin).Status;
            if (actionsData.Type == Enums.EClientMarketingType.Contests)
                status = _ralbelixPosWebApi.GiveContest(actionsData.PhoneNumber, actionsData.Id, Settings.Default.Pin).Status;

            if (status == false)
                PluginContext.Log.Error($"Client \"{actionsData.PhoneNumber}\" couldn't participate in the promotion.");
        }

        private void AddCoinsHandler()
        {
            // The loop enumerates the clone, while its deletes and updates act on the cache
            // itself.
            foreach (var addCoinsData in _cacheRalbelixAddCoinsOffline.Clone())
            {
                addCoinsData.Value.NumberOfAttempts++;

                var findClientResponse = _ralbelixPosWebApi.FindClient(addCoinsData.Value.PhoneNumber, Settings.Default.Pin);
                // Charge runs only if FindClient succeeds, so a failed client lookup also counts
                // as a failed attempt. The sum is narrowed to float for the call.
                var charged = findClientResponse.Status && _ralbelixPosWebApi.Charge((float)addCoinsData.Value.Sum, addCoinsData.Value.PhoneNumber, Settings.Default.Pin).Status;

                if (charged == true)
                {
                    _cacheRalbelixAddCoinsOffline.Delete(addCoinsData.Key);

                    continue;
                }

                // For example, an entry at 119 attempts is raised to 120 above; if it fails again,
                // it is deleted here and never resent.
                if (addCoinsData.Value.NumberOfAttempts >= _maxAttemptsAddCoins)
                {
                    _cacheRalbelixAddCoinsOffline.Delete(addCoinsData.Key);

                    continue;
                }

                // Writes the entry back under the same key with the raised count, so the attempt
                // total carries over to the next pass.
                _cacheRalbelixAddCoinsOffline.AddOrUpdate(addCoinsData.Key, new ModelRalbelixAddCoins(addCoinsData.Value.PhoneNumber, addCoinsData.Value.Sum)
                {
                    NumberOfAttempts = addCoinsData.Value.NumberOfAttempts
                });
            }
        }

        public void Dispose()
        {
            _subscriptions.Dispose();
        }
    }
}
