/*
 * The tests go through the payment dialogs with a script of console answers, which is fed to the
 * front's prompts in order. "1" plus a phone enters the guest by hand and "0" plus text reads a
 * QR. The lines after that decide whether to redeem coins, how many, and which reward to take.
 * front.Run gives commands such as pay, close, refund and session open or close. The assertions
 * read the server's lines, the store's orders, and OfflineQueue, the JSON of earn credits that are
 * waiting to be sent. Coins asks the service directly for the guest's balance.
 */
using System.Linq;
using braratro.Ralbelix.Client.Api.Models;
using braratro.Ralbelix.Client.Api.Properties;
using braratro.Ralbelix.Client.Api.WebApiClient;
using Resto.Front.Api.Extensions;
using Xunit;

namespace braratro.Ralbelix.Client.Api.Tests
{
    /// <summary>
    /// Paying an order with the "Ralbelix" payment type, as the front calls the
    /// registered PaymentProcessor, and closing or refunding it (OrderChangedSubscriber).
    /// Order 1 costs 1000, order 2 costs 320; guest 79001234567 has 800 coins and 10 percent.
    /// </summary>
    public class PaymentTests
    {
        private const string Guest = "79001234567";
        /// <summary>
        /// Manual answers the first prompt with "1" and then gives the guest's phone.
        /// </summary>
        private const string Manual = "1\n" + Guest + "\n";

        /// <summary>
        /// The balance is read from the service directly, not through the front.
        /// </summary>
        private static float Coins(string phone = Guest) =>
            new RalbelixPosWebApi("<API_KEY>", "test").FindClient(phone, "1").Result.Response.Coins;

        [Fact]
        public void RedeemThenAccrue()
        {
            // The script enters the guest by hand, agrees to redeem, asks for 300 coins, and
            // leaves the last prompt empty.
            using (var front = new TestFront(Manual + "y\n300\n\n"))
            {
                var output = front.Run("pay 1");

                // Order 1 costs 1000. Of that, 500 may be redeemed, and earning 10 percent of 1000
                // gives 100.
                Assert.Contains("Доступно для списания: 500", output);
                Assert.Contains("Баллов: 100", output);
                // The Ralbelix payment on the order equals the 300 coins redeemed.
                Assert.Equal(300m, front.Host.Store.FindOrderByNumber(1).Payments.Single().Sum);
                Assert.Equal(1, front.CountLines("holdCoins " + Guest + " coins=300"));
                Assert.Equal(1, front.CountLines("completeHold " + Guest));
                // The charge is made on the full 1000 and earns +100.
                Assert.Equal(1, front.CountLines("charge " + Guest + " amount=1000 coins=+100"));
                // 800 - 300 + 100 = 600.
                Assert.Equal(600f, Coins());
                // Once the braces and whitespace are trimmed, the queue is empty, so nothing is
                // waiting to be sent.
                Assert.Equal("", front.OfflineQueue.Trim('{', '}', ' ', '\n', '\r'));
            }
        }

        [Fact]
        public void GuestFoundByQrAndRefusedWhenUnknownOrUnreadableOrCancelled()
        {
            // There are four scripts. The first is a QR holding the guest's phone, declining to
            // redeem. The second is text that is not a QR. The third enters an unknown phone by
            // hand. The fourth enters an empty phone, which cancels the payment.
            using (var front = new TestFront("0\n{\"phone\": \"" + Guest + "\"}\nn\n\n" + "0\nnot a qr\n" + "1\n70000000001\n" + "1\n\n"))
            {
                Assert.Contains("Ф.И.О.: Иван Петров", front.Run("pay 2"));
                Assert.Contains("payment failed: Не удалось прочитать QR код", front.Run("pay 3"));
                Assert.Contains("payment failed: Клиент не зарегестрирован в системе Ralbelix.", front.Run("pay 3"));
                Assert.Contains("payment failed: Payment action cancelled.", front.Run("pay 3"));
                // None of the three failed attempts leaves a payment on order 3.
                Assert.Empty(front.Host.Store.FindOrderByNumber(3).Payments);
            }
        }

        [Fact]
        public void EarnOnlyIsQueuedAndSentOnCloseOrSessionClose()
        {
            // Both passes decline to redeem, so the earn is only queued and no charge is made
            // before the order closes.
            using (var front = new TestFront(Manual + "n\n\n" + Manual + "n\n\n"))
            {
                front.Run("pay 2");

                Assert.Contains("\"Sum\": 320", front.OfflineQueue);
                Assert.Equal(0, front.CountLines("charge " + Guest));

                front.Run("close 2");

                // Closing sends the queued charge: 10 percent of 320 is +32, which takes the
                // balance to 832.
                Assert.Equal(1, front.CountLines("charge " + Guest + " amount=320 coins=+32"));
                Assert.DoesNotContain(Guest, front.OfflineQueue);
                Assert.Equal(832f, Coins());

                // Order 3 is paid and the session is closed, and that sends its queued charge of
                // 500, which earns +50.
                front.Run("pay 3", "session close");
                Assert.Equal(1, front.CountLines("charge " + Guest + " amount=500 coins=+50"));
            }
        }

        [Fact]
        public void FailedHoldGoesOnWithoutRedeeming()
        {
            // After the hold fails, the extra "y" answers the prompt to go on without redeeming.
            using (var front = new TestFront(Manual + "y\n300\ny\n\n"))
            {
                // Another payment holds 700 of the guest's 800 coins.
                new RalbelixPosWebApi("<API_KEY>", "test").HoldCoins(700f, Guest, "1");

                front.Run("pay 1");

                // The payment is left at 0, and the full 1000 is queued as an earn credit.
                Assert.Equal(0m, front.Host.Store.FindOrderByNumber(1).Payments.Single().Sum);
                Assert.Contains("\"Sum\": 1000", front.OfflineQueue);
            }
        }

        [Fact]
        public void OfflineCreditIsQueuedAndSentWhenTheServiceIsBack()
        {
            using (var front = new TestFront(Manual + "y\n"))
            {
                // With the server down, the payment cannot reach the service, so the credit goes
                // to the queue.
                front.Server.Dispose();

                front.Run("pay 1");
                Assert.Contains("\"Sum\": 1000", front.OfflineQueue);

                front.Server.Start();
                // Opening a session sends the queued credit now that the server is back.
                front.Run("session open");

                Assert.Equal(1, front.CountLines("charge " + Guest + " amount=1000 coins=+100"));
                Assert.DoesNotContain(Guest, front.OfflineQueue);
            }
        }

        [Fact]
        public void QueueSurvivesRestartAndIsDroppedAfter120Attempts()
        {
            // The first entry is one attempt short of 120, and its phone is not registered, so
            // sending it fails. The second entry has made 5 attempts.
            const string queue = "{\"11111111-1111-1111-1111-111111111111\": {\"PhoneNumber\": \"70000000001\", \"Sum\": 100, \"NumberOfAttempts\": 119}," +
                                 " \"22222222-2222-2222-2222-222222222222\": {\"PhoneNumber\": \"70000000002\", \"Sum\": 100, \"NumberOfAttempts\": 5}}";
            using (var front = new TestFront(offlineQueue: queue))
            {
                front.Run("session open");

                // The failed send brings the first entry to 120 attempts and it is dropped. The
                // second entry stays in the queue at 6 attempts.
                Assert.DoesNotContain("70000000001", front.OfflineQueue);
                Assert.Contains("\"NumberOfAttempts\": 6", front.OfflineQueue);
            }
        }

        [Fact]
        public void MarketingDiscountAppliesOnceAndGiftIsGivenOnClose()
        {
            // The first script declines to redeem and takes reward 1. The second redeems 100 and
            // takes reward 0.
            using (var front = new TestFront(Manual + "n\n1\n" + Manual + "y\n100\n0\n"))
            {
                front.Run("pay 2");
                // The discount applied to order 2 takes its 320 down to 288.
                Assert.Equal(288m, front.Host.Store.FindOrderByNumber(2).ResultSum);
                front.Run("close 2");
                Assert.Equal(1, front.CountLines("giveAction " + Guest + " a-1"));

                front.Run("pay 1");
                front.Run("close 1");
                Assert.Equal(1, front.CountLines("give " + Guest + " gift=g-1"));
                // The expected balance starts at 800. It subtracts the 300-coin gift g-1. For
                // order 1 it adds 100 earned and subtracts 100 redeemed. It adds 32 earned on
                // order 2.
                Assert.Equal(800f - 300f + 100f - 100f + 32f, Coins());
            }
        }

        [Fact]
        public void DiscountRewardTheFrontLacksOrHasInactiveIsNotKept()
        {
            // Reward 3 is a discount that the front does not have, and reward 4 is one that is
            // inactive there.
            using (var front = new TestFront(Manual + "n\n3\n" + Manual + "n\n4\n"))
            {
                Assert.Contains("Акция Неизвестная скидка не найдена в системе braratro.", front.Run("pay 2"));
                Assert.Contains("Акция Скидка 20% не активирована в системе braratro.", front.Run("pay 3"));
                front.Run("close 2", "close 3");

                // Neither discount is added to the order, and neither action is sent when the
                // orders close.
                Assert.Empty(front.Host.Store.FindOrderByNumber(3).Discounts);
                Assert.Equal(0, front.CountLines("giveAction"));
            }
        }

        [Fact]
        public void RefundTakesBackAccruedAndGivesBackRedeemed()
        {
            using (var front = new TestFront(Manual + "y\n300\n\n" + Manual + "y\n300\n\n"))
            {
                front.Run("pay 1");
                var output = front.Run("refund 1");

                Assert.Contains("Клиенту " + Guest + " были успешно возвращены баллы.", output);
                // The refund takes back the 100 earned and returns the 300 redeemed, which brings
                // the balance back to 800.
                Assert.Equal(1, front.CountLines("withdrawCoins " + Guest + " coins=-100"));
                Assert.Equal(1, front.CountLines("addCoins " + Guest + " coins=+300"));
                Assert.Equal(800f, Coins());

                // As Pay leaves it when the accrual failed after the withdrawal.
                front.Run("pay 1");
                var context = front.Host.Store.FindOrderByNumber(1).Payments.Single().Context;
                // The rollback data is replaced, and only the withdrawal's transaction id is kept,
                // so there is no accrual left to take back.
                context.SetRollbackData(new ModelRollbackData(Guest) { WithdrawCoinsTransactionId = context.GetRollbackData<ModelRollbackData>().WithdrawCoinsTransactionId });
                front.Run("refund 1");
                // This time the refund only returns the 300 coins. The balance goes 800 - 300 +
                // 100 = 600 after the pay, and 600 + 300 = 900 after the refund.
                Assert.Equal(2, front.CountLines("addCoins " + Guest + " coins=+300"));
                Assert.Equal(900f, Coins());
            }
        }

        [Fact]
        public void RedemptionIsCappedByLimitBalanceAndOrderSum()
        {
            using (var front = new TestFront(Manual + "y\n600\nn\n\n" + Manual + "y\n500\n\n"))
            {
                // Asking for 600 on order 1 is refused above the 500 cap. Declining to retry means
                // no hold is placed.
                Assert.Contains("500 - максимальное количество баллов для оплаты этого заказа.", front.Run("pay 1"));
                Assert.Equal(0, front.CountLines("holdCoins"));

                // With this setting, 640 becomes available on order 2's 320. Asking for 500 is
                // then cut to the order sum of 320.
                Settings.Default["LimitBonusPay"] = 200;
                var output = front.Run("pay 2");

                Assert.Contains("Доступно для списания: 640", output);
                Assert.Contains("Будет списано 320 баллов", output);
                Assert.Equal(1, front.CountLines("holdCoins " + Guest + " coins=320"));
            }
        }
    }
}
