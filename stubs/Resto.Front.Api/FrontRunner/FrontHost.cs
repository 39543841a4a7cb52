// STAND-IN for the POS front (host), not the real program: the host. It builds the in-memory front,
// hands it to the plug-ins through PluginContext, creates the plug-ins as the front does, and runs the
// typed commands that do what the front would do (pay through the registered payment system, close,
// refund, change a delivery's status or the stock, open/close the cafe session, press a plug-in button).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Exceptions;

namespace FrontRunner
{
    public sealed class FrontHost : IDisposable
    {
        private readonly TextWriter _output;
        private readonly InputPump _pump;
        private readonly List<IFrontPlugin> _plugins = new List<IFrontPlugin>();
        private bool _pluginsDisposed;
        private bool _disposed;

        public FrontHost(string frontDataPath, string storageDir, string logPath, TextReader input, TextWriter output)
        {
            if (input == null) throw new ArgumentNullException(nameof(input));
            _output = TextWriter.Synchronized(output ?? throw new ArgumentNullException(nameof(output)));
            FrontDataPath = Path.GetFullPath(frontDataPath);
            StorageDir = Path.GetFullPath(storageDir);
            LogPath = Path.GetFullPath(logPath);
            Directory.CreateDirectory(StorageDir);
            Directory.CreateDirectory(Path.GetDirectoryName(LogPath));

            Store = FrontStore.Load(FrontDataPath);
            Notifications = new FrontNotifications();
            Operations = new FrontOperations(Store, Notifications, _output);
            Integration = new FrontIntegration(StorageDir);
            Log = new FileLog(LogPath);
            _pump = new InputPump(input, _output, echo: true);
            ViewManager = new TerminalViewManager(_pump, _output);
            Printer = new ReceiptPrinter();
            PointOfSale = new PointOfSale();

            PluginContext.Initialize(Operations, Notifications, Log, Integration);
        }

        public string FrontDataPath { get; }
        public string StorageDir { get; }
        public string LogPath { get; }
        public FrontStore Store { get; }
        public FrontOperations Operations { get; }
        public FrontNotifications Notifications { get; }
        public FrontIntegration Integration { get; }
        public FileLog Log { get; }
        public TerminalViewManager ViewManager { get; }
        public ReceiptPrinter Printer { get; }
        public PointOfSale PointOfSale { get; }
        public IReadOnlyList<IFrontPlugin> Plugins => _plugins.ToList();
        public IReadOnlyList<string> ErrorMessages => Operations.ErrorMessages;
        public IReadOnlyList<MenuButton> MenuButtons => Operations.Buttons;

        /// <summary>Print each line read after its prompt (default true; the runner turns it off on a terminal).</summary>
        public bool EchoInput
        {
            get => _pump.Echo;
            set => _pump.Echo = value;
        }

        private void Say(string text)
        {
            _output.WriteLine(text);
            _output.Flush();
        }

        /// <summary>Creates every public non-abstract IFrontPlugin of the assembly by its parameterless constructor.</summary>
        public IReadOnlyList<IFrontPlugin> LoadPlugins(Assembly pluginAssembly)
        {
            var types = pluginAssembly.GetExportedTypes()
                .Where(t => t.IsClass && !t.IsAbstract && typeof(IFrontPlugin).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null)
                .ToList();
            if (types.Count == 0)
                Say($"no IFrontPlugin in {pluginAssembly.GetName().Name}");
            var created = new List<IFrontPlugin>();
            foreach (var type in types)
            {
                try
                {
                    var plugin = (IFrontPlugin)Activator.CreateInstance(type);
                    created.Add(plugin);
                    _plugins.Add(plugin);
                    _pluginsDisposed = false;
                    Say($"plug-in started: {type.FullName}");
                }
                catch (TargetInvocationException ex)
                {
                    var inner = ex.InnerException ?? ex;
                    Log.Error($"Plug-in {type.FullName} failed to start.", inner);
                    Say($"plug-in {type.FullName} failed to start: {inner.GetType().Name}: {inner.Message}");
                }
            }
            return created;
        }

        /// <summary>Prompt loop on the host's input until quit or the end of the input.</summary>
        public void Run()
        {
            Say("front runner ready; type help for the commands");
            while (true)
            {
                var line = _pump.ReadLine("front> ");
                if (line == null)
                {
                    Execute("quit");
                    return;
                }
                if (!Execute(line))
                    return;
            }
        }

        /// <summary>Runs one typed command; false on quit.</summary>
        public bool Execute(string commandLine)
        {
            var parts = (commandLine ?? string.Empty).Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
                return true;
            var args = parts.Skip(1).ToArray();
            try
            {
                switch (parts[0].ToLowerInvariant())
                {
                    case "help": Help(); break;
                    case "orders": ListOrders(); break;
                    case "deliveries": ListDeliveries(); break;
                    case "buttons": ListButtons(); break;
                    case "press": Press(args); break;
                    case "pay": Pay(args); break;
                    case "close": Close(args); break;
                    case "refund": Refund(args); break;
                    case "status": SetDeliveryStatus(args); break;
                    case "cooked": Cooked(args); break;
                    case "stock": Stock(args); break;
                    case "session": Session(args); break;
                    case "wait": Wait(args); break;
                    case "quit":
                    case "exit":
                        Quit();
                        return false;
                    default:
                        Say($"unknown command '{parts[0]}'; type help");
                        break;
                }
            }
            catch (Exception ex)
            {
                Say($"error: {ex.GetType().Name}: {ex.Message}");
            }
            return true;
        }

        private void Help()
        {
            Say("commands:");
            Say("  orders                          list orders (id, number, status, sum, discounts, payments)");
            Say("  deliveries                      list delivery orders");
            Say("  buttons                         list the plug-in menu buttons");
            Say("  press <n>                       press plug-in menu button n");
            Say("  pay <order number> [type]       pay the rest of an order (payment type name, default Ralbelix)");
            Say("  close <order number>            close an order");
            Say("  refund <order number>           return the order's payments");
            Say("  status <DeliveryId> <status>    set a delivery's status (" + string.Join(", ", Enum.GetNames(typeof(DeliveryStatus))) + ")");
            Say("  cooked <DeliveryId>             mark a delivery's items cooked");
            Say("  stock <product> <amount|remove> change a product's remaining amount");
            Say("  session open | session close    open or close the cafe session");
            Say("  wait <seconds>                  let the plug-in's timers work");
            Say("  quit                            unload the plug-ins and stop");
        }

        // ----- listings -----

        private static string M(decimal value) => FrontStore.Money(value);

        private static string Discounts(Order o) =>
            o.Discounts.Count == 0
                ? "none"
                : string.Join("; ", o.Discounts.OfType<DiscountItem>().Select(d =>
                    d.DiscountType.Name + (d.Percent.HasValue ? $" {M(d.Percent.Value)}%" : $" {M(d.Sum ?? 0m)}")));

        private static string Payments(Order o) =>
            o.Payments.Count == 0
                ? "none"
                : string.Join("; ", o.Payments.Select(p => $"{p.PaymentType.Name} {M(p.Sum)}{(p.IsProcessed ? " processed" : "")}"));

        private void ListOrders()
        {
            foreach (var o in Store.Orders)
            {
                var kind = o is DeliveryOrder d ? $"delivery {d.DeliveryId}, " : "";
                Say($"order {o.Number} ({kind}id {o.Id}) status {o.Status} sum {M(o.ResultSum)} (full {M(o.FullSum)}) "
                    + $"discounts: {Discounts(o)} payments: {Payments(o)}");
            }
        }

        private static string Modifiers(IEnumerable<ModifierItem> modifiers) =>
            string.Concat(modifiers.Select(m => $" +{m.Product.Name} x{M(m.Amount)}" + (m.GroupName != null ? $" ({m.GroupName})" : "")));

        private static string Item(IOrderItem item)
        {
            switch (item)
            {
                case OrderCompoundItem c:
                    return $"{c.Product.Name} x{M(c.Amount)} (compound{(c.PrimaryComponent != null ? ", primary " + c.PrimaryComponent.Product.Name + Modifiers(c.PrimaryComponent.Modifiers) : "")})"
                           + (c.Size != null ? $" size {c.Size.Name}" : "") + Modifiers(c.Modifiers) + $" = {M(c.Sum)}"
                           + (c.CookingFinishTime.HasValue ? " cooked" : "");
                case OrderItem i:
                    return $"{i.Product.Name} x{M(i.Amount)}" + (i.Size != null ? $" size {i.Size.Name}" : "") + $" @ {M(i.ItemPrice)}"
                           + Modifiers(i.Modifiers) + $" = {M(i.Sum)}" + (i.CookingFinishTime.HasValue ? $" cooked {i.CookingFinishTime:HH:mm}" : "");
                default:
                    return item?.ToString();
            }
        }

        private void ListDeliveries()
        {
            foreach (var d in Store.DeliveryOrders)
            {
                Say($"delivery {d.DeliveryId} (order {d.Number}, id {d.Id}) {d.DeliveryStatus}, order {d.Status}, sum {M(d.ResultSum)}, created {d.CreateTime:yyyy-MM-dd HH:mm}");
                Say($"  type: {d.OrderType?.Name ?? "-"}; client: {d.Client?.Name ?? "-"} ({string.Join(", ", d.Client?.Phones ?? new List<string>())}); phone {d.Phone}");
                Say($"  address: {(d.Address == null ? "pickup (no address)" : d.Address.ToString())}");
                foreach (var item in d.Items)
                    Say($"  item: {Item(item)}");
                foreach (var combo in d.Combos)
                    Say($"  combo: {combo.Name} x{combo.Amount} price {M(combo.Price)} ({combo.Items.Count} items)");
                Say($"  payments: {Payments(d)}");
                Say($"  discounts: {Discounts(d)}");
                Say($"  comment: {(d.Comment ?? "-").Replace("\n", "\\n")}");
                Say($"  custom data: {d.CustomApiData ?? "-"}; marketing source: {d.MarketingSource?.Name ?? "-"}; expected: {d.ExpectedDeliverTime:yyyy-MM-dd HH:mm}");
            }
        }

        private void ListButtons()
        {
            var buttons = MenuButtons;
            if (buttons.Count == 0) Say("no plug-in buttons");
            for (var i = 0; i < buttons.Count; i++)
                Say($"{i}. {buttons[i].Caption}");
        }

        // ----- commands -----

        private static int IntArg(string[] args, int index, string what)
        {
            if (args.Length <= index || !int.TryParse(args[index], NumberStyles.Integer, CultureInfo.InvariantCulture, out var n))
                throw new ArgumentException($"{what} expected");
            return n;
        }

        private Order OrderArg(string[] args) =>
            Store.FindOrderByNumber(IntArg(args, 0, "order number")) ?? throw new ArgumentException($"no order {args[0]}");

        private DeliveryOrder DeliveryArg(string[] args) =>
            Store.FindDelivery(IntArg(args, 0, "DeliveryId")) ?? throw new ArgumentException($"no delivery {args[0]}");

        private void Press(string[] args)
        {
            var n = IntArg(args, 0, "button number");
            var buttons = MenuButtons;
            if (n < 0 || n >= buttons.Count) throw new ArgumentException($"no button {n}");
            Say($"pressed: {buttons[n].Caption}");
            buttons[n].Callback((ViewManager, Printer));
            Say($"done: {buttons[n].Caption}");
        }

        private void AddPayment(Order order, PaymentItem payment)
        {
            lock (Store.SyncRoot) order.Payments = order.Payments.Concat(new[] { payment }).ToList();
            Operations.RaiseOrderUpdated(order);
        }

        private void RemovePayment(Order order, PaymentItem payment)
        {
            lock (Store.SyncRoot) order.Payments = order.Payments.Where(p => !ReferenceEquals(p, payment)).ToList();
            Operations.RaiseOrderUpdated(order);
        }

        private void Pay(string[] args)
        {
            var order = OrderArg(args);
            var typeName = args.Length > 1 ? string.Join(" ", args.Skip(1)) : "Ralbelix";
            var type = Store.FindPaymentType(typeName) ?? throw new ArgumentException($"no payment type '{typeName}'");
            if (order.Status == OrderStatus.Closed || order.Status == OrderStatus.Deleted)
                throw new InvalidOperationException($"order {order.Number} is {order.Status}");
            var rest = order.ResultSum - order.PaidSum;
            if (rest <= 0m)
            {
                Say($"order {order.Number} is paid already");
                return;
            }

            var cashier = Store.CurrentUser;
            var processor = Operations.ProcessorFor(type);
            if (processor == null)
            {
                AddPayment(order, new PaymentItem { Id = Guid.NewGuid(), PaymentType = type, Sum = rest, IsProcessed = true });
                Say($"paid: {type.Name} {M(rest)} on order {order.Number}");
                return;
            }

            // As the front: collect, add the payment item, let the system adjust it, then pay.
            var context = new PaymentDataContext();
            PaymentItem payment = null;
            try
            {
                processor.CollectData(order.Id, type.Id, cashier, Printer, ViewManager, context);
                payment = new PaymentItem { Id = Guid.NewGuid(), PaymentType = type, Sum = rest, IsExternal = true, Context = context };
                AddPayment(order, payment);
                processor.OnPaymentAdded(order, payment, cashier, Operations, Printer, ViewManager, context);
                payment.TransactionId = Guid.NewGuid();
                processor.Pay(payment.Sum, order, payment, payment.TransactionId.Value, PointOfSale, cashier, Operations, Printer, ViewManager, context);
                lock (Store.SyncRoot) payment.IsProcessed = true;
                Say($"paid: {type.Name} {M(payment.Sum)} on order {order.Number} (sum {M(order.ResultSum)}, paid {M(order.PaidSum)})");
            }
            catch (Exception ex) when (ex is PaymentActionFailedException || ex is PaymentActionCancelledException)
            {
                Say($"payment failed: {ex.Message}");
                if (payment != null) RemovePayment(order, payment);
            }
            catch (Exception ex)
            {
                Log.Error("Payment system error.", ex);
                Say($"payment error: {ex.GetType().Name}: {ex.Message}");
                if (payment != null) RemovePayment(order, payment);
            }
        }

        private void Close(string[] args)
        {
            var order = OrderArg(args);
            lock (Store.SyncRoot) order.Status = OrderStatus.Closed;
            Say($"order {order.Number} closed (sum {M(order.ResultSum)}, paid {M(order.PaidSum)})");
            Operations.RaiseOrderUpdated(order);
        }

        private void Refund(string[] args)
        {
            var order = OrderArg(args);
            var payments = order.Payments.Reverse().ToList();
            if (payments.Count == 0)
            {
                Say($"order {order.Number} has no payments");
                return;
            }
            var cashier = Store.CurrentUser;
            foreach (var payment in payments)
            {
                var processor = Operations.ProcessorFor(payment.PaymentType);
                if (processor != null && payment.Context != null)
                {
                    try
                    {
                        processor.ReturnPayment(payment.Sum, order.Id, payment.PaymentType.Id, payment.TransactionId ?? Guid.Empty,
                            PointOfSale, cashier, Printer, ViewManager, payment.Context);
                    }
                    catch (Exception ex) when (ex is PaymentActionFailedException || ex is PaymentActionCancelledException)
                    {
                        Say($"payment failed: {ex.Message}");
                        return;
                    }
                    catch (Exception ex)
                    {
                        Log.Error("Payment system error.", ex);
                        Say($"payment error: {ex.GetType().Name}: {ex.Message}");
                        return;
                    }
                }
                RemovePayment(order, payment);
                Say($"payment returned: {payment.PaymentType.Name} {M(payment.Sum)} on order {order.Number}");
            }
        }

        private void SetDeliveryStatus(string[] args)
        {
            var delivery = DeliveryArg(args);
            if (args.Length < 2 || !Enum.TryParse(args[1], true, out DeliveryStatus status) || !Enum.IsDefined(typeof(DeliveryStatus), status))
                throw new ArgumentException("status expected: " + string.Join(", ", Enum.GetNames(typeof(DeliveryStatus))));
            DeliveryStatus old;
            lock (Store.SyncRoot)
            {
                old = delivery.DeliveryStatus;
                delivery.DeliveryStatus = status;
            }
            Say($"delivery {delivery.DeliveryId}: {old} -> {status}");
            Operations.RaiseOrderUpdated(delivery);
        }

        private void Cooked(string[] args)
        {
            var delivery = DeliveryArg(args);
            var now = DateTime.Now;
            lock (Store.SyncRoot)
                foreach (var item in delivery.Items.OfType<OrderItem>())
                    item.CookingFinishTime = item.CookingFinishTime ?? now;
            Say($"delivery {delivery.DeliveryId}: items cooked");
            Operations.RaiseOrderUpdated(delivery);
        }

        private void Stock(string[] args)
        {
            if (args.Length < 2) throw new ArgumentException("stock <product name or id> <amount|remove>");
            var name = string.Join(" ", args.Take(args.Length - 1));
            var value = args[args.Length - 1];
            var product = Store.FindProduct(name) ?? throw new ArgumentException($"no product '{name}' (or more than one)");
            string was, now;
            lock (Store.SyncRoot)
            {
                was = Store.Remaining.TryGetValue(product, out var old) ? M(old) : "none";
                if (string.Equals(value, "remove", StringComparison.OrdinalIgnoreCase))
                    Store.Remaining.Remove(product);
                else if (decimal.TryParse(value.Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out var amount))
                    Store.Remaining[product] = amount;
                else
                    throw new ArgumentException("amount or remove expected");
                now = Store.Remaining.TryGetValue(product, out var current) ? M(current) : "removed";
            }
            Say($"stock: {product.Name} {was} -> {now}");
            Notifications.RaiseProductsRemainingAmountsChanged();
        }

        private void Session(string[] args)
        {
            var what = args.FirstOrDefault()?.ToLowerInvariant();
            if (what == "open")
            {
                Say("cafe session opening");
                Notifications.RaiseCafeSessionOpening(Printer, ViewManager);
            }
            else if (what == "close")
            {
                Say("cafe session closing");
                Notifications.RaiseCafeSessionClosing(Printer, ViewManager);
            }
            else
            {
                throw new ArgumentException("session open | session close");
            }
        }

        private void Wait(string[] args)
        {
            var seconds = args.Length > 0 && double.TryParse(args[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var s) ? s : 1;
            Thread.Sleep(TimeSpan.FromSeconds(Math.Max(0, seconds)));
        }

        private void Quit()
        {
            DisposePlugins();
            var buttons = MenuButtons;
            Say($"plug-ins disposed; buttons left: {buttons.Count}{(buttons.Count > 0 ? " (" + string.Join(", ", buttons.Select(b => b.Caption)) + ")" : "")}");
        }

        private void DisposePlugins()
        {
            if (_pluginsDisposed) return;
            _pluginsDisposed = true;
            foreach (var plugin in _plugins)
            {
                try
                {
                    plugin.Dispose();
                }
                catch (Exception ex)
                {
                    Log.Error($"Plug-in {plugin.GetType().FullName} failed to dispose.", ex);
                    Say($"plug-in {plugin.GetType().FullName} failed to dispose: {ex.Message}");
                }
            }
        }

        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            DisposePlugins();
            _pump.Dispose();
        }
    }
}
