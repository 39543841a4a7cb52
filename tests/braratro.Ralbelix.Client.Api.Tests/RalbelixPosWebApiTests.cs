/*
 * The tests call RalbelixPosWebApi directly against a TestServer. Each result exposes Status,
 * StatusCode, Error and Result.Response. A failed argument check returns BadRequest without
 * sending anything. An error reply from the service keeps status OK with Status false and an Error
 * set. A wrong key gives Forbidden with no Error, and a host where nothing listens gives
 * RequestTimeout.
 */
using System.Collections.Generic;
using System.Net;
using braratro.Ralbelix.Client.Api.WebApiClient;
using braratro.Ralbelix.Client.Api.WebApiClient.Dto.DeliveryModule.DeliverySaveCategory;
using braratro.Ralbelix.Client.Api.WebApiClient.Dto.GoodModule.GoodsSavePosition;
using Xunit;

namespace braratro.Ralbelix.Client.Api.Tests
{
    /// <summary>
    /// The service client's public calls against the replacement server.
    /// </summary>
    public class RalbelixPosWebApiTests
    {
        private const string Key = "<API_KEY>";
        private const string Guest = "79001234567";

        [Fact]
        public void ArgumentChecksFailEarlyAndSendNothing()
        {
            using (var server = new TestServer())
            {
                var api = new RalbelixPosWebApi(Key, "test");

                // Each call leaves out a different required argument. The key is cleared only
                // after the others, so only CheckPin fails on it.
                var noPhone = api.FindClient("", "1");
                var noAmount = api.Charge(0f, Guest, "1");
                var noPin = api.HoldCoins(10f, Guest, null, null);
                var noCode = api.GoodsSavePosition(new List<DtoRequestGoodsSavePosition> { new DtoRequestGoodsSavePosition { Name = "A" } });
                api.ApiKey = "";
                var noKey = api.CheckPin("1");

                Assert.Equal(HttpStatusCode.BadRequest, noPhone.StatusCode);
                Assert.Equal("Argument \"phone\" can't be null or empty.", noPhone.Error);
                Assert.Equal(HttpStatusCode.BadRequest, noAmount.StatusCode);
                Assert.Contains("amount", noAmount.Error);
                Assert.Equal("Argument \"pin\" or \"inn\" must be set.", noPin.Error);
                Assert.Equal("Argument \"request.Code\" can't be null or empty.", noCode.Error);
                Assert.Equal("Field \"ApiKey\" can't be null or empty.", noKey.Error);
                Assert.False(noPhone.Status || noAmount.Status || noPin.Status || noCode.Status || noKey.Status);
                // No server lines shows that none of the five failed calls sent a request.
                Assert.Empty(server.Lines);
            }
        }

        [Fact]
        public void GuestAndAccess()
        {
            using (new TestServer())
            {
                var api = new RalbelixPosWebApi("", "test");

                // A key is obtained from a login, and the following calls use it.
                var key = api.GetApiKey("demo@mail.example", "<PASSWORD>");
                Assert.True(key.Status);
                api.ApiKey = key.Result.Response;

                Assert.True(api.CheckPin("1").Status);
                Assert.False(api.CheckPin("999").Status);

                var client = api.FindClient(Guest, "1");
                Assert.True(client.Status);
                Assert.Equal("Иван Петров", client.Result.Response.Name);
                Assert.Equal(800f, client.Result.Response.Coins);

                // An unknown phone gets an answer with status OK but Status false and an error.
                var unknown = api.FindClient("70000000001", "1");
                Assert.Equal(HttpStatusCode.OK, unknown.StatusCode);
                Assert.False(unknown.Status);
                Assert.False(string.IsNullOrEmpty(unknown.Error));

                var charged = api.AddPointsReturnCoins(200f, Guest, "1");
                var transaction = api.FindTransaction(charged.Result.Response.TransactionId, "1");
                Assert.True(transaction.Status);
                Assert.Equal(Guest, transaction.Result.Response.Phone);
                // The transaction for the 200 charged records the guest and the 20 coins earned.
                Assert.Equal(20f, transaction.Result.Response.Coins);
            }
        }

        [Fact]
        public void EarningShowsUpOnTheGuest()
        {
            using (new TestServer())
            {
                var api = new RalbelixPosWebApi(Key, "test");

                Assert.Equal(100f, api.CalculateCharge(1000f, Guest, "1").Result.Response.Coins);
                // CalculateCharge only computes the 100. The balance stays at 800.
                Assert.Equal(800f, api.FindClient(Guest, "1").Result.Response.Coins);

                Assert.True(api.Charge(1000f, Guest, "1").Result.Response);
                var returned = api.AddPointsReturnCoins(100f, Guest, "1");
                Assert.True(returned.Result.Response.Result);
                Assert.Equal(10f, returned.Result.Response.Coins);
                Assert.True(api.AddCoins(Guest, 5f, "1").Status);
                // 800 + 100 + 10 + 5 = 915.
                Assert.Equal(915f, api.FindClient(Guest, "1").Result.Response.Coins);

                // SetCoins replaces the balance outright.
                Assert.True(api.SetCoins(42f, Guest, "1").Status);
                Assert.Equal(42f, api.FindClient(Guest, "1").Result.Response.Coins);
            }
        }

        [Fact]
        public void SpendingHoldsCompletesCancelsAndRefusesShortBalance()
        {
            using (new TestServer())
            {
                var api = new RalbelixPosWebApi(Key, "test");

                var hold = api.HoldCoins(300f, Guest, "1");
                Assert.True(hold.Status);
                var completed = api.CompleteHold(300f, hold.Result.Response, Guest, "1");
                Assert.True(completed.Status);
                Assert.False(string.IsNullOrEmpty(completed.Result.Response.TransactionId));
                // A hold can be completed only once.
                Assert.False(api.CompleteHold(300f, hold.Result.Response, Guest, "1").Status);
                // Completing the 300 hold takes the balance to 500.
                Assert.Equal(500f, api.FindClient(Guest, "1").Result.Response.Coins);

                var released = api.HoldCoins(400f, Guest, "1");
                // With 400 of the 500 held, a further hold of 200 is refused until the first hold
                // is cancelled.
                Assert.False(api.HoldCoins(200f, Guest, "1").Status);
                Assert.True(api.CancelHold(400f, released.Result.Response, Guest, "1").Status);
                Assert.True(api.HoldCoins(200f, Guest, "1").Status);

                Assert.True(api.PayWithCoins(Guest, 50f, "1").Result.Response);
                var withdrawn = api.WithdrawCoins(50f, Guest, "1");
                Assert.True(withdrawn.Result.Response.Result);
                // 500 - 50 - 50 = 400, so the open 200 hold does not lower the reported balance.
                Assert.Equal(400f, api.FindClient(Guest, "1").Result.Response.Coins);

                var shortBalance = api.WithdrawCoins(10000f, Guest, "1");
                Assert.False(shortBalance.Status);
                Assert.False(string.IsNullOrEmpty(shortBalance.Error));
            }
        }

        [Fact]
        public void MarketingGiftsAndActions()
        {
            using (var server = new TestServer())
            {
                var api = new RalbelixPosWebApi(Key, "test");

                var presents = api.GetPresents("1");
                // The g-1 gift costs 300, so giving it takes the guest from 800 to 500. An unknown
                // phone is refused.
                Assert.Contains(presents.Result.Response, p => p.Id == "g-1" && p.Cost == 300f);

                Assert.True(api.GiveOutGift(Guest, "g-1", "1").Status);
                Assert.Equal(500f, api.FindClient(Guest, "1").Result.Response.Coins);
                Assert.False(api.GiveOutGift("79000000000", "g-1", "1").Status);

                var marketing = api.GetClientMarketing(Guest, "1").Result.Response;
                Assert.Contains(marketing.Actions, a => a.Id == "a-1" && a.RewardType == "discount");
                Assert.NotEmpty(api.GetClientActions(Guest, "1").Result.Response);
                Assert.NotEmpty(api.GetClientRecurrents(Guest, "1").Result.Response);
                Assert.NotEmpty(api.GetClientContests(Guest, "1").Result.Response);

                Assert.True(api.GiveAction(Guest, "a-1", "1").Status);
                Assert.True(api.GiveRecurrent(Guest, "r-1", "1").Status);
                Assert.True(api.GiveContest(Guest, "k-1", "1").Status);
                // The action is confirmed by its request line on the server.
                Assert.Contains(server.Lines, l => l.Contains("giveAction") && l.Contains("a-1"));
            }
        }

        [Fact]
        public void CatalogueCategoryAndGoods()
        {
            using (new TestServer())
            {
                var api = new RalbelixPosWebApi(Key, "test");

                var category = api.DeliverySaveCategory(new DtoRequestDeliverySaveCategory { NameRu = "Пицца", ExternalId = "c1" });
                Assert.True(category.Status);
                Assert.False(string.IsNullOrEmpty(category.Result.Response));

                var goods = api.GoodsSavePosition(new List<DtoRequestGoodsSavePosition>
                {
                    new DtoRequestGoodsSavePosition { Name = "Кофе", Code = "001" },
                    new DtoRequestGoodsSavePosition { Name = "Чай", Code = "002" }
                });
                Assert.True(goods.Status);
                // The goods response keeps the codes in the order they were sent.
                Assert.Equal(new[] { "001", "002" }, System.Array.ConvertAll(goods.Result.Response, g => g.Code));
            }
        }

        [Fact]
        public void PipelineSortsErrorRepliesFailuresAndSilence()
        {
            using (new TestServer())
            {
                var errorReply = new RalbelixPosWebApi(Key, "test").CheckPin("999");
                Assert.Equal(HttpStatusCode.OK, errorReply.StatusCode);
                Assert.False(errorReply.Status);
                Assert.False(string.IsNullOrEmpty(errorReply.Error));
                // An error reply carries no Result.
                Assert.Null(errorReply.Result);

                var wrongKey = new RalbelixPosWebApi("wrong", "test").FindClient(Guest, "1");
                Assert.False(wrongKey.Status);
                Assert.Equal(HttpStatusCode.Forbidden, wrongKey.StatusCode);
                // A rejected key gives Forbidden with no Error text.
                Assert.Null(wrongKey.Error);
            }

            // The server has been disposed, so the host now points at a free port where nothing
            // listens. The call fails with RequestTimeout.
            Properties.Settings.Default["RalbelixHost"] = "http://127.0.0.1:" + TestServer.FreePort();
            var silent = new RalbelixPosWebApi(Key, "test").FindClient(Guest, "1");
            Assert.False(silent.Status);
            Assert.Equal(HttpStatusCode.RequestTimeout, silent.StatusCode);
        }
    }
}
