// STAND-IN for the POS front (host), not the real program: the one in-memory store of the front,
// seeded from front-data.json. Every read and change takes SyncRoot (the plug-in works from timer and
// worker threads). The public getters give snapshots for the runner's listings and for tests.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;

namespace FrontRunner
{
    public sealed class FrontStore
    {
        public object SyncRoot { get; } = new object();

        public TerminalsGroup TerminalGroup { get; private set; }
        public DeliverySettings DeliverySettings { get; private set; }

        internal readonly List<MarketingSource> MarketingSourceList = new List<MarketingSource>();
        internal readonly List<PaymentType> PaymentTypeList = new List<PaymentType>();
        internal readonly List<DiscountType> DiscountTypeList = new List<DiscountType>();
        internal readonly List<OrderType> OrderTypeList = new List<OrderType>();
        internal readonly List<User> UserList = new List<User>();
        internal readonly List<Region> RegionList = new List<Region>();
        internal readonly List<Street> StreetList = new List<Street>();
        internal readonly List<Client> ClientList = new List<Client>();
        internal readonly List<ProductGroup> GroupList = new List<ProductGroup>();
        internal readonly List<ProductTemplate> TemplateList = new List<ProductTemplate>();
        internal readonly List<Product> ProductList = new List<Product>();
        internal readonly List<Order> OrderList = new List<Order>();
        /// <summary>Keyed by the store's own Product instances (the plug-in compares keys by identity).</summary>
        internal readonly Dictionary<Product, decimal> Remaining = new Dictionary<Product, decimal>();

        // ----- snapshots (public, for the runner and tests) -----

        public IReadOnlyList<MarketingSource> MarketingSources => Snapshot(MarketingSourceList);
        public IReadOnlyList<PaymentType> PaymentTypes => Snapshot(PaymentTypeList);
        public IReadOnlyList<DiscountType> DiscountTypes => Snapshot(DiscountTypeList);
        public IReadOnlyList<OrderType> OrderTypes => Snapshot(OrderTypeList);
        public IReadOnlyList<User> Users => Snapshot(UserList);
        public IReadOnlyList<Region> Regions => Snapshot(RegionList);
        public IReadOnlyList<Street> Streets => Snapshot(StreetList);
        public IReadOnlyList<Client> Clients => Snapshot(ClientList);
        public IReadOnlyList<ProductGroup> ProductGroups => Snapshot(GroupList);
        public IReadOnlyList<Product> Products => Snapshot(ProductList);
        /// <summary>All orders: open orders and delivery orders.</summary>
        public IReadOnlyList<Order> Orders => Snapshot(OrderList);
        public IReadOnlyList<DeliveryOrder> DeliveryOrders
        {
            get { lock (SyncRoot) return OrderList.OfType<DeliveryOrder>().ToList(); }
        }

        public IReadOnlyDictionary<Product, decimal> RemainingAmounts
        {
            get { lock (SyncRoot) return new Dictionary<Product, decimal>(Remaining); }
        }

        /// <summary>The user logged in at this terminal (the last user of the data file).</summary>
        public User CurrentUser
        {
            get { lock (SyncRoot) return UserList.LastOrDefault(); }
        }

        private List<T> Snapshot<T>(List<T> list)
        {
            lock (SyncRoot) return list.ToList();
        }

        // ----- lookups -----

        public Product FindProduct(Guid id)
        {
            lock (SyncRoot) return ProductList.FirstOrDefault(p => p.Id == id);
        }

        /// <summary>By id, exact name (case-insensitive) or a unique part of the name.</summary>
        public Product FindProduct(string nameOrId)
        {
            lock (SyncRoot)
            {
                if (Guid.TryParse(nameOrId, out var id))
                    return ProductList.FirstOrDefault(p => p.Id == id);
                var exact = ProductList.FirstOrDefault(p => string.Equals(p.Name, nameOrId, StringComparison.OrdinalIgnoreCase));
                if (exact != null)
                    return exact;
                var parts = ProductList.Where(p => p.Name.IndexOf(nameOrId, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
                return parts.Count == 1 ? parts[0] : null;
            }
        }

        public ProductGroup FindGroup(Guid id)
        {
            lock (SyncRoot) return GroupList.FirstOrDefault(g => g.Id == id);
        }

        public Order FindOrder(Guid id)
        {
            lock (SyncRoot) return OrderList.FirstOrDefault(o => o.Id == id);
        }

        public Order FindOrderByNumber(int number)
        {
            lock (SyncRoot) return OrderList.FirstOrDefault(o => o.Number == number);
        }

        public DeliveryOrder FindDelivery(int deliveryId)
        {
            lock (SyncRoot) return OrderList.OfType<DeliveryOrder>().FirstOrDefault(o => o.DeliveryId == deliveryId);
        }

        public PaymentType FindPaymentType(string name)
        {
            lock (SyncRoot)
                return PaymentTypeList.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase))
                       ?? PaymentTypeList.FirstOrDefault(p => p.Name.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        internal int NextOrderNumber() => OrderList.Count == 0 ? 1 : OrderList.Max(o => o.Number) + 1;

        internal int NextDeliveryId()
        {
            var deliveries = OrderList.OfType<DeliveryOrder>().ToList();
            return deliveries.Count == 0 ? 101 : deliveries.Max(d => d.DeliveryId) + 1;
        }

        // ----- seeding -----

        public static FrontStore Load(string path)
        {
            // Unlike the real front, which does not take its data from such a file, this stub
            // seeds everything once from JSON; a file holding the literal null throws here, and
            // any id in the data that names no seeded entity throws from Require during Seed.
            var data = JsonConvert.DeserializeObject<FrontData>(File.ReadAllText(path))
                       ?? throw new InvalidDataException("Empty front data file: " + path);
            var store = new FrontStore();
            store.Seed(data);
            return store;
        }

        private void Seed(FrontData d)
        {
            var tg = d.TerminalGroup ?? new TerminalGroupData { Id = Guid.NewGuid(), Name = "Терминал" };
            TerminalGroup = new TerminalsGroup
            {
                Id = tg.Id,
                Name = tg.Name,
                PriceCategory = new PriceCategory { Id = tg.PriceCategory?.Id ?? Guid.Empty, Name = tg.PriceCategory?.Name ?? "Основная" }
            };
            DeliverySettings = new DeliverySettings { DefaultDeliveryDuration = TimeSpan.FromMinutes(d.DeliveryDurationMinutes) };

            MarketingSourceList.AddRange(d.MarketingSources.Select(m => new MarketingSource { Id = m.Id, Name = m.Name }));
            PaymentTypeList.AddRange(d.PaymentTypes.Select(p => new PaymentType
            {
                Id = p.Id, Name = p.Name, CanBeExternalProcessed = p.CanBeExternalProcessed, IsHidden = p.IsHidden, IsEnabled = p.IsEnabled
            }));
            DiscountTypeList.AddRange(d.DiscountTypes.Select(t => new DiscountType
            {
                Id = t.Id, Name = t.Name, IsActive = t.IsActive, Percent = t.Percent, Sum = t.Sum
            }));
            OrderTypeList.AddRange(d.OrderTypes.Select(o => new OrderType { Id = o.Id, Name = o.Name, OrderServiceType = o.ServiceType }));
            UserList.AddRange(d.Users.Select(u => new User { Id = u.Id, Name = u.Name, Pin = u.Pin }));
            RegionList.AddRange(d.Regions.Select(r => new Region { Id = r.Id, Name = r.Name }));
            StreetList.AddRange(d.Streets.Select(s => new Street { Id = s.Id, Name = s.Name }));
            // Every seeded client gets today's date as its creation date, whereas a real front
            // reports the date the client was actually created.
            ClientList.AddRange(d.Clients.Select(c => new Client { Id = c.Id, Name = c.Name, Phones = c.Phones.ToList(), DateCreated = DateTime.Today }));

            GroupList.AddRange(d.ProductGroups.Select(g => new ProductGroup { Id = g.Id, Name = g.Name, ParentId = g.ParentId }));

            // Products first without modifiers (modifiers name other products), then templates and modifiers.
            foreach (var p in d.Products)
            {
                var product = new Product
                {
                    Id = p.Id,
                    Name = p.Name,
                    Description = p.Description ?? string.Empty,
                    IsActive = p.IsActive,
                    Type = p.Type,
                    Price = p.Price,
                    Parent = p.GroupId.HasValue ? Require(GroupList.FirstOrDefault(g => g.Id == p.GroupId), "group", p.GroupId) : null,
                    MenuSections = p.MenuSections?.Select(n => (IMenuSection)new MenuSection { Name = n }).ToList(),
                    Image = string.IsNullOrEmpty(p.Image) ? null : Convert.FromBase64String(p.Image)
                };
                if (p.Scale != null && p.Scale.Sizes.Count > 0)
                {
                    var sizes = p.Scale.Sizes.Select(s => new ProductSize { Id = s.Id, Name = s.Name, Price = s.Price }).ToList();
                    product.Scale = new ProductScale
                    {
                        Sizes = sizes,
                        DefaultSize = sizes.FirstOrDefault(s => s.Id == p.Scale.DefaultSizeId) ?? sizes[0]
                    };
                }
                product.Parent?.Children.Add(product);
                ProductList.Add(product);
            }

            foreach (var t in d.Templates)
            {
                TemplateList.Add(new ProductTemplate
                {
                    Id = t.Id,
                    Name = t.Name,
                    CommonSimpleModifiers = t.CommonSimpleModifiers.Select(SimpleModifierOf).ToList(),
                    SplittableSimpleModifiers = t.SplittableSimpleModifiers.Select(SimpleModifierOf).ToList(),
                    CommonGroupModifiers = t.CommonGroupModifiers.Select(GroupModifierOf).ToList(),
                    SplittableGroupModifiers = t.SplittableGroupModifiers.Select(GroupModifierOf).ToList()
                });
            }

            foreach (var p in d.Products)
            {
                var product = ProductList.First(x => x.Id == p.Id);
                product.SimpleModifiers = p.SimpleModifiers.Select(SimpleModifierOf).ToList();
                product.GroupModifiers = p.GroupModifiers.Select(GroupModifierOf).ToList();
                if (p.TemplateId.HasValue)
                    product.Template = Require(TemplateList.FirstOrDefault(t => t.Id == p.TemplateId), "template", p.TemplateId);
            }

            foreach (var o in d.Orders.Concat(d.DeliveryOrders))
                OrderList.Add(OrderOf(o));

            foreach (var r in d.RemainingAmounts)
                Remaining[Require(FindProduct(r.ProductId), "product", r.ProductId)] = r.Amount;
        }

        private ISimpleModifier SimpleModifierOf(SimpleModifierData m) => new SimpleModifier
        {
            Product = Require(ProductList.FirstOrDefault(p => p.Id == m.ProductId), "modifier product", m.ProductId),
            MinimumAmount = m.Min,
            MaximumAmount = m.Max
        };

        private IGroupModifier GroupModifierOf(GroupModifierData m)
        {
            var group = Require(GroupList.FirstOrDefault(g => g.Id == m.GroupId), "modifier group", m.GroupId);
            var items = m.Items.Count > 0
                ? m.Items.Select(id => Require(ProductList.FirstOrDefault(p => p.Id == id), "modifier product", id)).ToList()
                : group.Children.ToList();
            return new GroupModifier
            {
                ProductGroup = group,
                MinimumAmount = m.Min,
                MaximumAmount = m.Max,
                Items = items.Select(p => (IChildModifier)new ChildModifier { Product = p }).ToList()
            };
        }

        private Order OrderOf(OrderData o)
        {
            // Seeded orders carry no stored times: creation, expected delivery and cooking times
            // are taken relative to the moment of loading, so a delivery with CreatedMinutesAgo 30
            // loaded at 12:00 gets CreateTime 11:30 and each reload shifts them, unlike a real
            // front, whose times are fixed when the events happen.
            var now = DateTime.Now;
            Order order;
            if (o.DeliveryId.HasValue)
            {
                var street = o.Address == null ? null : Require(StreetList.FirstOrDefault(s => s.Id == o.Address.StreetId), "street", o.Address.StreetId);
                var client = o.ClientId.HasValue ? Require(ClientList.FirstOrDefault(c => c.Id == o.ClientId), "client", o.ClientId) : null;
                order = new DeliveryOrder
                {
                    DeliveryId = o.DeliveryId.Value,
                    DeliveryStatus = o.DeliveryStatus,
                    Comment = o.Comment,
                    CreateTime = now.AddMinutes(-o.CreatedMinutesAgo),
                    ExpectedDeliverTime = now.AddMinutes(o.ExpectedInMinutes),
                    ExpectedDeliveryDuration = DeliverySettings.DefaultDeliveryDuration,
                    MarketingSource = o.MarketingSourceId.HasValue
                        ? Require(MarketingSourceList.FirstOrDefault(m => m.Id == o.MarketingSourceId), "marketing source", o.MarketingSourceId)
                        : null,
                    CustomApiData = o.CustomApiData,
                    OrderType = o.OrderTypeId.HasValue ? Require(OrderTypeList.FirstOrDefault(t => t.Id == o.OrderTypeId), "order type", o.OrderTypeId) : null,
                    Client = client,
                    Phone = o.Phone ?? client?.Phones.FirstOrDefault(),
                    Address = street == null ? null : new DeliveryAddress
                    {
                        StreetId = street.Id, StreetName = street.Name, RegionId = o.Address.RegionId, House = o.Address.House, Flat = o.Address.Flat
                    },
                    UserName = UserList.LastOrDefault()?.Name
                };
            }
            else
            {
                order = new Order();
            }

            order.Id = o.Id;
            order.Number = o.Number;
            order.Status = o.Status;
            order.SeedSum = o.Sum;
            order.Items = o.Items.Select(i =>
            {
                var product = Require(FindProduct(i.ProductId), "product", i.ProductId);
                return (IOrderItem)new OrderProductItem
                {
                    // Order item ids are generated anew on every load, so an item id kept by a
                    // plug-in does not survive a runner restart, while in a real front an item
                    // keeps its id.
                    Id = Guid.NewGuid(),
                    Product = product,
                    Amount = i.Amount,
                    Price = i.Price,
                    Size = i.SizeId.HasValue ? (product.Scale as ProductScale)?.Sizes.FirstOrDefault(s => s.Id == i.SizeId) : null,
                    CookingFinishTime = i.Cooked ? now : (DateTime?)null
                };
            }).ToList();
            order.Discounts = o.Discounts.Select(id =>
            {
                var type = Require(DiscountTypeList.FirstOrDefault(t => t.Id == id), "discount type", id);
                return (IDiscountItem)new DiscountItem { DiscountType = type, Percent = type.Percent, Sum = type.Percent.HasValue ? null : type.Sum };
            }).ToList();
            // Every seeded payment is marked external regardless of the data and gets a new id on
            // each load, unlike a real front, which tells external payments from its own and keeps
            // their ids.
            order.Payments = o.Payments.Select(p => new PaymentItem
            {
                Id = Guid.NewGuid(),
                PaymentType = Require(PaymentTypeList.FirstOrDefault(t => t.Id == p.PaymentTypeId), "payment type", p.PaymentTypeId),
                Sum = p.Sum,
                IsProcessed = p.IsProcessed,
                IsExternal = true
            }).ToList();
            return order;
        }

        private static T Require<T>(T value, string what, Guid? id) where T : class =>
            value ?? throw new InvalidDataException($"front data: unknown {what} {id}");

        // ----- formatting helpers for the runner -----

        internal static string Money(decimal value) => value.ToString("0.##", CultureInfo.InvariantCulture);
    }
}
