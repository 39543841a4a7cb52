// Replacement of the Ralbelix loyalty service for local runs and tests, written from the project's calls
// (RalbelixPosWebApi, OrderService, RalbelixMenuService) and the DTOs that read the replies. Not the real
// service: state lives in memory, seeded from a JSON data file; every reply is computed from that state.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RalbelixServer
{
    public sealed class RalbelixService : IDisposable
    {
        // Transaction types reported by findTransaction.
        const int TxCharge = 1, TxAddCoins = 2, TxPayWithCoins = 3, TxCompleteHold = 4, TxGift = 5, TxSetCoins = 6;

        sealed class Guest { public string Phone, Name, Email, Id, Secret, Level; public int Percent; public decimal Coins; }
        sealed class Gift { public string Id, Name, Img; public decimal Cost; public bool First; }
        sealed class Offer { public string Id, Name, Description, RewardType, ExternalId, ExternalRewardId, RewardDiscount; public int Coins; }
        sealed class Offers { public List<Offer> Actions = new List<Offer>(), Recurrents = new List<Offer>(), Contests = new List<Offer>(); }
        sealed class Tx { public string Id, ClientId, Phone, Time; public int Type; public decimal Coins, Amount; }
        sealed class Hold { public string Id, Phone; public decimal Coins; }
        sealed class Refusal : Exception { public Refusal(string m) : base(m) { } }

        sealed class Call
        {
            public string Method, Path, Body;
            public Dictionary<string, string> Q = new Dictionary<string, string>();
            public string Line;
            public string P(string name) => Q.TryGetValue(name, out var v) ? v : null;
        }

        readonly object _gate = new object();
        readonly TextWriter _out;
        readonly HttpListener _listener = new HttpListener();
        readonly Dictionary<string, Func<Call, object>> _routes;
        Thread _thread;
        volatile bool _running;

        // State.
        string _apiKey, _email, _password;
        HashSet<string> _pins, _inns;
        readonly Dictionary<string, Guest> _guests = new Dictionary<string, Guest>();
        readonly List<Gift> _gifts = new List<Gift>();
        readonly Dictionary<string, Offers> _offers = new Dictionary<string, Offers>();
        readonly Dictionary<string, Tx> _txs = new Dictionary<string, Tx>();
        readonly Dictionary<string, Hold> _holds = new Dictionary<string, Hold>();
        readonly List<string> _participations = new List<string>();
        readonly Dictionary<string, JObject> _categories = new Dictionary<string, JObject>();
        readonly Dictionary<string, JObject> _products = new Dictionary<string, JObject>();
        readonly Dictionary<string, string> _goods = new Dictionary<string, string>();   // code -> id
        readonly List<JObject> _incoming = new List<JObject>();
        readonly HashSet<string> _processed = new HashSet<string>();
        readonly Dictionary<string, List<string>> _orderEvents = new Dictionary<string, List<string>>();
        int _nextTx, _nextHold, _nextCategory, _nextGood;

        public int Port { get; }
        public string Url => $"http://127.0.0.1:{Port}";

        public RalbelixService(string dataFile, int port, TextWriter output)
        {
            Port = port;
            _out = output ?? TextWriter.Null;
            Load(JObject.Parse(File.ReadAllText(dataFile, Encoding.UTF8)));
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            _routes = new Dictionary<string, Func<Call, object>>(StringComparer.Ordinal)
            {
                ["rest/pos/getApiKey"] = GetApiKey,
                ["rest/pos/checkPin"] = CheckPin,
                ["rest/pos/findClient"] = FindClient,
                ["rest/pos/findTransaction"] = FindTransaction,
                ["rest/pos/charge"] = Charge,
                ["rest/pos/calculateCharge"] = CalculateCharge,
                ["rest/pos/addCoins"] = AddCoins,
                ["rest/pos/setCoins"] = SetCoins,
                ["rest/pos/payWithCoins"] = c => Debit(c, false),
                ["rest/pos/withdrawCoins"] = c => Debit(c, true),
                ["rest/pos/holdCoins"] = HoldCoins,
                ["rest/pos/completeHold"] = CompleteHold,
                ["rest/pos/cancelHold"] = CancelHold,
                ["rest/pos/getPresents"] = GetPresents,
                ["rest/pos/give"] = Give,
                ["rest/pos/getClientMarketing"] = GetClientMarketing,
                ["rest/pos/getClientActions"] = c => ListOffers(c, OffersOf(c).Actions, "coins"),
                ["rest/pos/getClientContests"] = c => ListOffers(c, OffersOf(c).Contests, "rewardCoins"),
                ["rest/pos/getClientRecurrents"] = c => ListOffers(c, OffersOf(c).Recurrents, "coins"),
                ["rest/pos/giveAction"] = c => Participate(c, "giveAction", "actionId", OffersOf(c).Actions),
                ["rest/pos/giveRecurrent"] = c => Participate(c, "giveRecurrent", "recurrentId", OffersOf(c).Recurrents),
                ["rest/pos/giveContest"] = c => Participate(c, "giveContest", "contestId", OffersOf(c).Contests),
                ["delivery/saveCategory"] = SaveCategory,
                ["goods/saveGoods"] = SaveGoods,
                ["rest/delivery/getBraratroOrders"] = GetOrders,
                ["rest/delivery/setOrderProcessed"] = c => OrderEvent(c, "setOrderProcessed"),
                ["rest/delivery/sendBraratroOrderError"] = c => OrderEvent(c, "sendBraratroOrderError"),
                ["rest/delivery/changeStatus"] = c => OrderEvent(c, "changeStatus"),
                ["rest/delivery/setPaid"] = c => OrderEvent(c, "setPaid"),
                ["rest/delivery/cancelOrder"] = c => OrderEvent(c, "cancelOrder"),
                ["rest/delivery/saveCategories"] = c => SaveCatalogue(c, "saveCategories", _categories),
                ["rest/delivery/saveProducts"] = c => SaveCatalogue(c, "saveProducts", _products),
            };
        }

        void Load(JObject d)
        {
            _apiKey = (string)d["apiKey"]; _email = (string)d["email"]; _password = (string)d["password"];
            _pins = new HashSet<string>(d["pins"]?.Values<string>() ?? Enumerable.Empty<string>());
            _inns = new HashSet<string>(d["inns"]?.Values<string>() ?? Enumerable.Empty<string>());
            foreach (var g in d["guests"] ?? new JArray())
                _guests[(string)g["phone"]] = new Guest
                {
                    Phone = (string)g["phone"], Name = (string)g["name"], Email = (string)g["email"], Id = (string)g["id"],
                    Secret = (string)g["secret"], Level = (string)g["level"], Percent = (int?)g["percent"] ?? 0, Coins = (decimal?)g["coins"] ?? 0m,
                };
            foreach (var g in d["gifts"] ?? new JArray())
                _gifts.Add(new Gift { Id = (string)g["id"], Name = (string)g["name"], Img = (string)g["img"] ?? "", Cost = (decimal?)g["cost"] ?? 0m, First = (bool?)g["first"] ?? false });
            foreach (var p in (d["offers"] as JObject)?.Properties() ?? Enumerable.Empty<JProperty>())
                _offers[p.Name] = new Offers { Actions = ReadOffers(p.Value["actions"]), Recurrents = ReadOffers(p.Value["recurrents"]), Contests = ReadOffers(p.Value["contests"]) };
            foreach (var o in d["incomingOrders"] ?? new JArray())
                _incoming.Add((JObject)o);
        }

        static List<Offer> ReadOffers(JToken list) => (list ?? new JArray()).Select(o => new Offer
        {
            Id = (string)o["id"], Name = (string)o["name"] ?? "", Description = (string)o["description"] ?? "", RewardType = (string)o["rewardType"] ?? "",
            ExternalId = (string)o["externalId"] ?? "", ExternalRewardId = (string)o["externalRewardId"] ?? "", RewardDiscount = (string)o["rewardDiscount"] ?? "",
            Coins = (int?)o["coins"] ?? 0,
        }).ToList();

        /// <summary>Adds an incoming delivery order (raw JSON object with deliveryData.id) to the queue.</summary>
        public void AddIncomingOrder(string orderJson) { lock (_gate) _incoming.Add(JObject.Parse(orderJson)); }

        public void Start()
        {
            _listener.Start();
            _running = true;
            _thread = new Thread(Loop) { IsBackground = true, Name = "RalbelixService" };
            _thread.Start();
        }

        public void Stop()
        {
            if (!_running) return;
            _running = false;
            try { _listener.Stop(); _listener.Close(); } catch (Exception) { }
            _thread?.Join(2000);
        }

        public void Dispose() => Stop();

        void Loop()
        {
            while (_running)
            {
                HttpListenerContext ctx;
                try { ctx = _listener.GetContext(); }
                catch (Exception) { if (!_running || !_listener.IsListening) break; continue; }
                try { Handle(ctx); }
                catch (Exception e) { Say($"500 internal error: {e.Message}"); }
            }
        }

        void Handle(HttpListenerContext ctx)
        {
            var req = ctx.Request;
            var call = new Call { Method = req.HttpMethod };
            var raw = req.RawUrl ?? "/";
            var qm = raw.IndexOf('?');
            var path = qm < 0 ? raw : raw.Substring(0, qm);
            if (path.StartsWith("http", StringComparison.OrdinalIgnoreCase)) path = new Uri(path).AbsolutePath;
            while (path.Contains("//")) path = path.Replace("//", "/");
            call.Path = Uri.UnescapeDataString(path).Trim('/');
            if (qm >= 0)
                foreach (var pair in raw.Substring(qm + 1).Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var eq = pair.IndexOf('=');
                    var k = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
                    call.Q[k] = eq < 0 ? "" : WebUtility.UrlDecode(pair.Substring(eq + 1));
                }
            if (req.HasEntityBody)
                using (var r = new StreamReader(req.InputStream, Encoding.UTF8)) call.Body = r.ReadToEnd();

            int status = 200;
            string body;
            lock (_gate)
            {
                try
                {
                    if (!_routes.TryGetValue(call.Path, out var handler))
                    {
                        status = 404;
                        body = "{\"response\":false,\"error\":\"Not found\",\"errorMessage\":\"No such endpoint\"}";
                        call.Line = $"404 no endpoint {call.Method} /{call.Path}";
                    }
                    else if (call.Path != "rest/pos/getApiKey" && call.P("_apikey") != _apiKey)
                    {
                        status = 403;
                        body = "{\"response\":false,\"error\":\"Forbidden\",\"errorMessage\":\"Wrong API key\"}";
                        call.Line = $"403 {(call.P("_apikey") == null ? "missing" : "wrong")} _apikey on {call.Path}";
                    }
                    else
                    {
                        if (call.Path.StartsWith("rest/pos/") && call.Path != "rest/pos/getApiKey") CheckPinInn(call);
                        body = JsonConvert.SerializeObject(handler(call));
                    }
                }
                catch (Refusal r)
                {
                    body = JsonConvert.SerializeObject(new { response = false, error = r.Message, errorMessage = r.Message });
                    call.Line = $"refused {call.Path}: {r.Message}";
                }
                catch (Exception e) when (e is JsonException || e is FormatException || e is InvalidCastException)
                {
                    body = JsonConvert.SerializeObject(new { response = false, error = "Bad request", errorMessage = e.Message });
                    call.Line = $"refused {call.Path}: bad request body ({e.Message})";
                }
            }

            // The line is printed before the reply, so a caller that got its answer finds it printed.
            Say(call.Line ?? $"{call.Path} answered");
            var bytes = new UTF8Encoding(false).GetBytes(body);
            var resp = ctx.Response;
            resp.StatusCode = status;
            resp.ContentType = "application/json; charset=utf-8";
            resp.ContentLength64 = bytes.Length;
            try { resp.OutputStream.Write(bytes, 0, bytes.Length); resp.Close(); }
            catch (Exception) { }
        }

        void Say(string line)
        {
            lock (_out) { _out.WriteLine(line); _out.Flush(); }
        }

        // ---------- helpers ----------

        static string F(decimal d) => d.ToString("0.##", CultureInfo.InvariantCulture);
        static string Now() => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

        void CheckPinInn(Call c)
        {
            var pin = c.P("pin"); var inn = c.P("inn");
            if (string.IsNullOrEmpty(pin) && string.IsNullOrEmpty(inn)) throw new Refusal("pin or inn is required");
            if (!string.IsNullOrEmpty(pin) && !_pins.Contains(pin)) throw new Refusal($"Unknown PIN {pin}");
            if (!string.IsNullOrEmpty(inn) && !_inns.Contains(inn)) throw new Refusal($"Unknown INN {inn}");
        }

        Guest GuestOf(Call c)
        {
            var phone = c.P("phone");
            if (string.IsNullOrEmpty(phone)) throw new Refusal("phone is required");
            if (!_guests.TryGetValue(phone, out var g)) throw new Refusal($"Client not found: {phone}");
            return g;
        }

        static decimal Amount(Call c, bool allowZero = false)
        {
            if (!decimal.TryParse(c.P("amount"), NumberStyles.Float, CultureInfo.InvariantCulture, out var a) || a < 0 || (a == 0 && !allowZero))
                throw new Refusal($"amount must be a {(allowZero ? "non-negative" : "positive")} number, got '{c.P("amount")}'");
            return a;
        }

        decimal Held(Guest g) => _holds.Values.Where(h => h.Phone == g.Phone).Sum(h => h.Coins);
        decimal Available(Guest g) => g.Coins - Held(g);

        void EnsureAvailable(Guest g, decimal coins)
        {
            if (Available(g) < coins)
                throw new Refusal($"Not enough coins: {g.Phone} has {F(Available(g))} available, {F(coins)} asked");
        }

        Tx Record(Guest g, int type, decimal coins, decimal amount)
        {
            var tx = new Tx { Id = "t" + (++_nextTx), ClientId = g.Id, Phone = g.Phone, Type = type, Coins = coins, Amount = amount, Time = Now() };
            _txs[tx.Id] = tx;
            return tx;
        }

        Offers OffersOf(Call c)
        {
            var g = GuestOf(c);
            c.Line = $"{c.Path.Substring("rest/pos/".Length)} {g.Phone}";
            return _offers.TryGetValue(g.Phone, out var o) ? o : new Offers();
        }

        static object OfferJson(Offer o, string coinsKey, bool floatCoins)
        {
            var j = new JObject
            {
                ["id"] = o.Id, ["name"] = o.Name, ["description"] = o.Description, ["rewardType"] = o.RewardType,
                [coinsKey] = floatCoins ? (JToken)(double)o.Coins : o.Coins,
                ["externalId"] = o.ExternalId, ["externalRewardId"] = o.ExternalRewardId, ["rewardDiscount"] = o.RewardDiscount,
            };
            return j;
        }

        static object GiftJson(Gift g, bool full) => full
            ? (object)new { id = g.Id, name = g.Name, cost = g.Cost, first = g.First, img = g.Img, name_en = "", name_ru = g.Name, name_ee = "" }
            : new { id = g.Id, name = g.Name, cost = g.Cost, first = g.First, img = g.Img };

        JToken ParseBody(Call c)
        {
            if (string.IsNullOrWhiteSpace(c.Body)) throw new Refusal("request body is empty");
            return JToken.Parse(c.Body);
        }

        // ---------- rest/pos ----------

        object GetApiKey(Call c)
        {
            if (c.P("email") != _email || c.P("password") != _password)
                throw new Refusal($"Wrong email or password for '{c.P("email")}'");
            c.Line = $"getApiKey {c.P("email")}: key given";
            return new { response = _apiKey };
        }

        object CheckPin(Call c)
        {
            var pin = c.P("pin");
            if (string.IsNullOrEmpty(pin)) throw new Refusal("pin is required");
            c.Line = $"checkPin {pin}: ok";
            return new { response = $"PIN {pin} accepted" };
        }

        object FindClient(Call c)
        {
            var g = GuestOf(c);
            var visited = _txs.Values.Any(t => t.Phone == g.Phone);
            c.Line = $"findClient {g.Phone}: {g.Name} coins={F(g.Coins)} held={F(Held(g))} level={g.Level}";
            return new { response = new { name = g.Name, email = g.Email, telephone = g.Phone, id = g.Id, secret = g.Secret, coins = g.Coins, visited, level = g.Level, percent = g.Percent } };
        }

        object FindTransaction(Call c)
        {
            var id = c.P("id");
            if (string.IsNullOrEmpty(id) || !_txs.TryGetValue(id, out var t)) throw new Refusal($"Transaction not found: {id}");
            c.Line = $"findTransaction {t.Id}: phone={t.Phone} type={t.Type} coins={F(t.Coins)} amount={F(t.Amount)}";
            return new { response = new { id = t.Id, clientId = t.ClientId, phone = t.Phone, type = t.Type, coins = t.Coins, time = t.Time, amount = t.Amount } };
        }

        static decimal Earned(Guest g, decimal amount) => Math.Round(amount * g.Percent / 100m, 2);

        object Charge(Call c)
        {
            var g = GuestOf(c); var amount = Amount(c);
            var coins = Earned(g, amount);
            g.Coins += coins;
            var tx = Record(g, TxCharge, coins, amount);
            c.Line = $"charge {g.Phone} amount={F(amount)} coins=+{F(coins)} balance={F(g.Coins)} tx={tx.Id}";
            if (c.P("returnCoins") == "1")
                return new { response = new { transactionId = tx.Id, result = true, coins, referralCoins = 0m } };
            return new { response = true };
        }

        object CalculateCharge(Call c)
        {
            var g = GuestOf(c); var amount = Amount(c);
            var coins = Earned(g, amount);
            c.Line = $"calculateCharge {g.Phone} amount={F(amount)} coins={F(coins)} (nothing stored)";
            return new { response = new { result = true, coins, referralCoins = 0m } };
        }

        object AddCoins(Call c)
        {
            var g = GuestOf(c); var amount = Amount(c);
            g.Coins += amount;
            var tx = Record(g, TxAddCoins, amount, 0m);
            c.Line = $"addCoins {g.Phone} coins=+{F(amount)} balance={F(g.Coins)} tx={tx.Id}";
            return new { response = new { result = true, coins = amount, transactionId = tx.Id } };
        }

        object SetCoins(Call c)
        {
            var g = GuestOf(c); var amount = Amount(c, allowZero: true);
            var delta = amount - g.Coins;
            g.Coins = amount;
            var tx = Record(g, TxSetCoins, delta, 0m);
            c.Line = $"setCoins {g.Phone} balance={F(g.Coins)} (change {(delta >= 0 ? "+" : "")}{F(delta)}) tx={tx.Id}";
            return new { response = true };
        }

        // rest/pos/payWithCoins answers {response: bool}; rest/pos/withdrawCoins answers
        // {response: {result, transactionId}}.
        object Debit(Call c, bool resultShape)
        {
            var g = GuestOf(c); var amount = Amount(c);
            EnsureAvailable(g, amount);
            g.Coins -= amount;
            var tx = Record(g, TxPayWithCoins, -amount, amount);
            c.Line = $"{c.Path.Substring("rest/pos/".Length)} {g.Phone} coins=-{F(amount)} balance={F(g.Coins)} tx={tx.Id}";
            if (resultShape) return new { response = new { result = true, transactionId = tx.Id } };
            return new { response = true };
        }

        object HoldCoins(Call c)
        {
            var g = GuestOf(c); var amount = Amount(c);
            EnsureAvailable(g, amount);
            var h = new Hold { Id = "h" + (++_nextHold), Phone = g.Phone, Coins = amount };
            _holds[h.Id] = h;
            c.Line = $"holdCoins {g.Phone} coins={F(amount)} hold={h.Id} available={F(Available(g))}";
            return new { response = h.Id };
        }

        Hold HoldOf(Call c, Guest g)
        {
            var id = c.P("holdId");
            if (string.IsNullOrEmpty(id) || !_holds.TryGetValue(id, out var h) || h.Phone != g.Phone)
                throw new Refusal($"Hold not found: {id} for {g.Phone}");
            return h;
        }

        object CompleteHold(Call c)
        {
            var g = GuestOf(c); var amount = Amount(c); var h = HoldOf(c, g);
            if (amount > h.Coins) throw new Refusal($"Amount {F(amount)} exceeds hold {h.Id} of {F(h.Coins)}");
            _holds.Remove(h.Id);
            g.Coins -= amount;
            var tx = Record(g, TxCompleteHold, -amount, amount);
            c.Line = $"completeHold {g.Phone} hold={h.Id} coins=-{F(amount)} balance={F(g.Coins)} tx={tx.Id}";
            return new { response = new { result = true, transactionId = tx.Id } };
        }

        object CancelHold(Call c)
        {
            var g = GuestOf(c); var h = HoldOf(c, g);
            _holds.Remove(h.Id);
            c.Line = $"cancelHold {g.Phone} hold={h.Id} released={F(h.Coins)} available={F(Available(g))}";
            return new { response = true };
        }

        object GetPresents(Call c)
        {
            c.Line = $"getPresents: {_gifts.Count} gifts";
            return new { response = _gifts.Select(g => GiftJson(g, false)) };
        }

        object Give(Call c)
        {
            var g = GuestOf(c); var pid = c.P("pid");
            var gift = _gifts.FirstOrDefault(x => x.Id == pid) ?? throw new Refusal($"Gift not found: {pid}");
            EnsureAvailable(g, gift.Cost);
            g.Coins -= gift.Cost;
            var tx = Record(g, TxGift, -gift.Cost, 0m);
            c.Line = $"give {g.Phone} gift={gift.Id} ({gift.Name}) coins=-{F(gift.Cost)} balance={F(g.Coins)} tx={tx.Id}";
            return new { response = true };
        }

        object GetClientMarketing(Call c)
        {
            var o = OffersOf(c);
            c.Line += $": {o.Actions.Count} actions, {o.Contests.Count} contests, {o.Recurrents.Count} recurrents, {_gifts.Count} presents";
            return new
            {
                response = new
                {
                    actions = o.Actions.Select(x => OfferJson(x, "coins", true)),
                    contests = o.Contests.Select(x => OfferJson(x, "rewardCoins", true)),
                    recurrents = o.Recurrents.Select(x => OfferJson(x, "coins", true)),
                    presents = _gifts.Select(x => GiftJson(x, true)),
                }
            };
        }

        // The single lists carry their coins as int; the combined marketing reply carries floats.
        static object ListOffers(Call c, List<Offer> list, string coinsKey)
        {
            c.Line += $": {list.Count} ({string.Join(", ", list.Select(o => o.Id))})";
            return new { response = list.Select(o => OfferJson(o, coinsKey, false)) };
        }

        object Participate(Call c, string what, string idParam, List<Offer> list)
        {
            var id = c.P(idParam);
            var offer = list.FirstOrDefault(x => x.Id == id) ?? throw new Refusal($"{idParam} not found for {c.P("phone")}: {id}");
            _participations.Add($"{c.P("phone")}|{what}|{id}");
            var count = _participations.Count(p => p == $"{c.P("phone")}|{what}|{id}");
            c.Line = $"{what} {c.P("phone")} {offer.Id} ({offer.Name}, {offer.RewardType}) recorded, times={count}";
            return new { response = true };
        }

        // ---------- catalogue ----------

        object SaveCategory(Call c)
        {
            var b = ParseBody(c) as JObject ?? throw new Refusal("body must be a JSON object");
            var name = (string)b["name_ru"];
            if (string.IsNullOrEmpty(name)) throw new Refusal("name_ru is required");
            var ext = (string)b["ExternalId"];
            string id = null;
            if (!string.IsNullOrEmpty(ext) && _categories.TryGetValue(ext, out var old)) id = (string)old["id"];
            id = id ?? "cat-" + (++_nextCategory);
            b["id"] = id;
            _categories[string.IsNullOrEmpty(ext) ? id : ext] = b;
            c.Line = $"saveCategory '{name}' -> {id} (categories={_categories.Count})";
            return new { response = id };
        }

        object SaveGoods(Call c)
        {
            var list = ParseBody(c) as JArray ?? throw new Refusal("body must be a JSON array");
            var answer = new List<object>();
            foreach (var item in list)
            {
                var name = (string)item["name"] ?? (string)item["Name"]; var code = (string)item["code"] ?? (string)item["Code"];
                if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(code)) throw new Refusal("each item needs name and code");
                if (!_goods.TryGetValue(code, out var id)) _goods[code] = id = "good-" + (++_nextGood);
                answer.Add(new { code, id });
            }
            c.Line = $"saveGoods {list.Count} items (goods={_goods.Count})";
            return new { response = answer };
        }

        object SaveCatalogue(Call c, string what, Dictionary<string, JObject> store)
        {
            var list = ParseBody(c) as JArray ?? throw new Refusal("body must be a JSON array");
            int hidden = 0, noKey = 0, unknownCategory = 0;
            var shown = new List<string>();
            foreach (var item in list.OfType<JObject>())
            {
                var key = (string)item["externalId"];
                if (string.IsNullOrEmpty(key)) key = (string)item["id"];
                if (string.IsNullOrEmpty(key)) { noKey++; continue; }
                store[key] = item;
                shown.Add(Shown(item, key));
                if ((bool?)item["hidden"] == true) hidden++;
                var cat = (string)item["externalCategoryId"];
                if (store == _products && !string.IsNullOrEmpty(cat) && !_categories.ContainsKey(cat)) unknownCategory++;
            }
            var notes = new List<string>();
            if (store == _products) notes.Add($"{hidden} hidden");
            if (unknownCategory > 0) notes.Add($"{unknownCategory} with unknown category");
            if (noKey > 0) notes.Add($"{noKey} skipped without externalId/id");
            notes.Add($"total {store.Count}");
            c.Line = $"{what} {list.Count} items ({string.Join(", ", notes)}): {string.Join("; ", shown)}";
            return new { response = true };
        }

        // One catalogue entry as the line shows it: name, cost, a key that is not the plain id
        // (sized products), image, modifiers (min..max, "noAmount" when an option has it), hidden.
        static string Shown(JObject item, string key)
        {
            var s = (string)item["name_ru"] ?? key;
            if (((int?)item["cost"] ?? 0) != 0) s += " " + (int)item["cost"];
            if (key.Contains("|")) s += " id " + key;
            if (!string.IsNullOrEmpty((string)item["base64images"])) s += " +image";
            var mods = (item["modifiers"] as JArray)?.Select(m => $"{m["name"]} {m["min"]}..{m["max"]}"
                + ((m["options"] as JArray)?.Any(o => (bool?)o["noAmount"] == true) == true ? " noAmount" : "")).ToList();
            if (mods?.Count > 0) s += " mods[" + string.Join(", ", mods) + "]";
            return (bool?)item["hidden"] == true ? s + " hidden" : s;
        }

        // ---------- delivery orders ----------

        static string OrderId(JObject o) => o.SelectToken("deliveryData.id")?.ToString();

        object GetOrders(Call c)
        {
            var pending = _incoming.Where(o => !_processed.Contains(OrderId(o) ?? "")).ToList();
            c.Line = $"getBraratroOrders: {pending.Count} pending" + (pending.Count > 0 ? $" ({string.Join(", ", pending.Select(OrderId))})" : "");
            return new { response = pending };
        }

        static string Key(JObject b, string name) =>
            b?.Properties().FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase))?.Value?.ToString();

        object OrderEvent(Call c, string what)
        {
            var b = ParseBody(c) as JObject ?? throw new Refusal("body must be a JSON object");
            var id = Key(b, what == "changeStatus" ? "orderId" : "sourceOrderId") ?? Key(b, "sourceOrderId") ?? Key(b, "orderId");
            if (string.IsNullOrEmpty(id)) throw new Refusal("order id is required");
            string detail;
            switch (what)
            {
                case "setOrderProcessed": _processed.Add(id); detail = ""; break;
                case "sendBraratroOrderError": detail = " error=" + (Key(b, "amsg") ?? "").Replace("\r", " ").Replace("\n", " "); break;
                case "changeStatus": detail = $" {Key(b, "externalStatusId")} front={Key(b, "braratroOrderId")}"; break;
                default: detail = ""; break;
            }
            if (!_orderEvents.TryGetValue(id, out var events)) _orderEvents[id] = events = new List<string>();
            events.Add(what + detail);
            var known = _incoming.Any(o => OrderId(o) == id) ? "" : " (not in incoming queue)";
            c.Line = $"{what} order={id}{detail}{known} events={events.Count}";
            return new { response = true };
        }
    }
}
