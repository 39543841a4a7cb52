// STAND-IN for the POS front (host), not the real program: the edit session. Each call records a step
// and hands out a stub with a fresh id; IOperationService.SubmitChanges runs the steps against the
// store under its lock. New entities and changes to existing ones become visible together, and only
// when every step succeeded (a failing step throws out of SubmitChanges and nothing is kept).
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Editors.Stubs;

namespace FrontRunner
{
    public sealed class EditSession : IEditSession
    {
        private readonly List<(string What, Action<SubmitResult> Do)> _steps = new List<(string, Action<SubmitResult>)>();
        private bool _submitted;

        /// <summary>What the code asked for, in order (for listings and tests).</summary>
        public IReadOnlyList<string> Recorded => _steps.Select(s => s.What).ToList();

        private void Record(string what, Action<SubmitResult> step)
        {
            lock (_steps)
            {
                if (_submitted) throw new InvalidOperationException("The edit session was already submitted.");
                _steps.Add((what, step));
            }
        }

        internal SubmitResult Apply(FrontStore store, User user)
        {
            lock (_steps)
            {
                if (_submitted) throw new InvalidOperationException("The edit session was already submitted.");
                _submitted = true;
            }
            lock (store.SyncRoot)
            {
                var result = new SubmitResult(store, user);
                foreach (var step in _steps)
                    step.Do(result);
                result.Commit();
                return result;
            }
        }

        // ----- reference data -----

        public void CreateStreet(string name) => Record($"CreateStreet '{name}'", r =>
        {
            var trimmed = (name ?? string.Empty).Trim();
            if (trimmed.Length == 0) throw new ArgumentException("Street name is empty.");
            if (r.Store.StreetList.Concat(r.NewStreets).Any(s => string.Equals(s.Name, trimmed, StringComparison.OrdinalIgnoreCase)))
                return;
            r.NewStreets.Add(new Street { Id = Guid.NewGuid(), Name = trimmed });
        });

        public IClientStub CreateClient(Guid id, string name, IEnumerable<PhoneDto> phones, string comment, DateTime dateCreated)
        {
            var phoneList = (phones ?? Enumerable.Empty<PhoneDto>()).Select(p => p.PhoneValue).Where(p => !string.IsNullOrEmpty(p)).ToList();
            var stub = new ClientStub(id == Guid.Empty ? Guid.NewGuid() : id);
            Record($"CreateClient '{name}' {string.Join(",", phoneList)}", r =>
            {
                if (r.Store.ClientList.Any(c => c.Id == stub.Id)) throw new InvalidOperationException($"Client {stub.Id} already exists.");
                var client = new Client { Id = stub.Id, Name = name, Phones = phoneList, Comment = comment, DateCreated = dateCreated };
                r.NewClients.Add(client);
                r.Created[stub.Id] = client;
            });
            return stub;
        }

        // ----- delivery orders -----

        public INewDeliveryOrderStub CreateDeliveryOrder(int? number, DateTime createTime, string phone, AddressDto address, DateTime expectedDeliverTime,
            IOrderType orderType, IClientStub client, IUser user, TimeSpan expectedDeliveryDuration)
        {
            var stub = new DeliveryOrderStub(Guid.NewGuid());
            Record($"CreateDeliveryOrder type '{orderType?.Name}' phone {phone}", r =>
            {
                var type = r.Store.OrderTypeList.FirstOrDefault(t => t.Id == orderType?.Id)
                           ?? throw new InvalidOperationException($"Order type {orderType?.Id} not found.");
                if (type.OrderServiceType == OrderServiceTypes.Common)
                    throw new InvalidOperationException($"Order type '{type.Name}' is not a delivery type.");
                if (type.OrderServiceType == OrderServiceTypes.DeliveryByCourier && address == null)
                    throw new InvalidOperationException("A courier delivery needs an address.");

                DeliveryAddress deliveryAddress = null;
                if (address != null)
                {
                    var street = r.Store.StreetList.Concat(r.NewStreets).FirstOrDefault(s => s.Id == address.StreetId)
                                 ?? throw new InvalidOperationException($"Street {address.StreetId} not found.");
                    deliveryAddress = new DeliveryAddress
                    {
                        StreetId = street.Id, StreetName = street.Name, RegionId = address.RegionId, House = address.House,
                        Building = address.Building, Flat = address.Flat, Floor = address.Floor, Entrance = address.Entrance
                    };
                }

                var theClient = (client == null ? null : r.Created.TryGetValue(client.Id, out var c) ? c as Client : null)
                                ?? r.Store.ClientList.FirstOrDefault(x => x.Id == client?.Id)
                                ?? throw new InvalidOperationException($"Client {client?.Id} not found.");

                var delivery = new DeliveryOrder
                {
                    Id = stub.Id,
                    Number = number ?? r.NextOrderNumber(),
                    Status = OrderStatus.New,
                    DeliveryId = r.NextDeliveryId(),
                    DeliveryStatus = DeliveryStatus.Unconfirmed,
                    CreateTime = createTime,
                    Phone = phone,
                    Address = deliveryAddress,
                    ExpectedDeliverTime = expectedDeliverTime,
                    ExpectedDeliveryDuration = expectedDeliveryDuration,
                    OrderType = type,
                    Client = theClient,
                    UserName = (user as User)?.Name ?? r.User?.Name
                };
                r.CreatedOrders.Add(delivery);
                r.Created[stub.Id] = delivery;
            });
            return stub;
        }

        public void ChangeDeliveryComment(string comment, INewDeliveryOrderStub deliveryOrder) =>
            Record("ChangeDeliveryComment", r => r.Delivery(deliveryOrder).Comment = comment);

        public void ChangeDeliveryCustomApiData(string customApiData, INewDeliveryOrderStub deliveryOrder) =>
            Record($"ChangeDeliveryCustomApiData '{customApiData}'", r => r.Delivery(deliveryOrder).CustomApiData = customApiData);

        public void ChangeDeliveryMarketingSource(INewDeliveryOrderStub deliveryOrder, IMarketingSource marketingSource) =>
            Record($"ChangeDeliveryMarketingSource '{marketingSource?.Name}'", r =>
                r.Delivery(deliveryOrder).MarketingSource = marketingSource == null
                    ? null
                    : r.Store.MarketingSourceList.FirstOrDefault(m => m.Id == marketingSource.Id)
                      ?? throw new InvalidOperationException($"Marketing source {marketingSource.Id} not found."));

        public void ChangeDeliveryExpectedDeliverTime(DateTime expectedDeliverTime, INewDeliveryOrderStub deliveryOrder) =>
            Record($"ChangeDeliveryExpectedDeliverTime {expectedDeliverTime:yyyy-MM-dd HH:mm}", r => r.Delivery(deliveryOrder).ExpectedDeliverTime = expectedDeliverTime);

        // ----- order content -----

        public INewOrderGuestItemStub AddOrderGuest(string name, INewOrderStub order)
        {
            var stub = new GuestStub(Guid.NewGuid());
            Record($"AddOrderGuest '{name}'", r =>
            {
                var o = r.NewOrder(order);
                var guest = new Guest { Id = stub.Id, Name = name };
                o.Guests = o.Guests.Concat(new[] { guest }).ToList();
                r.Created[stub.Id] = guest;
            });
            return stub;
        }

        public INewOrderProductItemStub AddOrderProductItem(decimal amount, IProduct product, INewOrderStub order, INewOrderGuestItemStub guest, IProductSize size, decimal? price = null)
        {
            var stub = new ProductItemStub(Guid.NewGuid());
            Record($"AddOrderProductItem {amount} x '{product?.Name}'" + (price.HasValue ? $" price {price}" : ""), r =>
            {
                var o = r.NewOrder(order);
                var p = r.Product(product);
                if (p.Template != null) throw new InvalidOperationException($"Product '{p.Name}' is compound: add it with AddOrderCompoundItem.");
                var item = new OrderProductItem
                {
                    Id = stub.Id, GuestId = guest?.Id, Product = p, Amount = PositiveAmount(amount), Size = r.Size(p, size), Price = price
                };
                o.Items = o.Items.Concat(new[] { item }).ToList();
                r.Created[stub.Id] = item;
            });
            return stub;
        }

        public INewOrderCompoundItemStub AddOrderCompoundItem(IProduct product, INewOrderStub order, INewOrderGuestItemStub guest, IProductSize size)
        {
            var stub = new CompoundItemStub(Guid.NewGuid());
            Record($"AddOrderCompoundItem '{product?.Name}'", r =>
            {
                var o = r.NewOrder(order);
                var p = r.Product(product);
                if (p.Template == null) throw new InvalidOperationException($"Product '{p.Name}' has no template: it is not compound.");
                var item = new OrderCompoundItem { Id = stub.Id, GuestId = guest?.Id, Product = p, Amount = 1, Size = r.Size(p, size) };
                o.Items = o.Items.Concat(new[] { item }).ToList();
                r.Created[stub.Id] = item;
            });
            return stub;
        }

        public INewOrderCompoundItemComponentStub AddPrimaryComponent(IProduct product, INewOrderStub order, INewOrderCompoundItemStub compoundItem)
        {
            var stub = new ComponentStub(Guid.NewGuid());
            Record($"AddPrimaryComponent '{product?.Name}'", r =>
            {
                r.NewOrder(order);
                var compound = r.Get<OrderCompoundItem>(compoundItem);
                var component = new CompoundComponent { Id = stub.Id, Product = r.Product(product) };
                compound.PrimaryComponent = component;
                r.Created[stub.Id] = component;
            });
            return stub;
        }

        public void ChangeOrderCookingItemAmount(decimal amount, IOrderCookingItemStub item, INewOrderStub order) =>
            Record($"ChangeOrderCookingItemAmount {amount}", r =>
            {
                r.NewOrder(order);
                r.Get<OrderItem>(item).Amount = PositiveAmount(amount);
            });

        public void AddOrderModifierItem(decimal amount, IProduct modifier, IProductGroup group, INewOrderStub order, IOrderCookingItemStub item) =>
            Record($"AddOrderModifierItem {amount} x '{modifier?.Name}'" + (group != null ? $" group '{group.Name}'" : ""), r =>
            {
                r.NewOrder(order);
                var target = r.Get<OrderItem>(item);
                var mod = r.Modifier(target.Product, modifier, group, amount);
                target.Modifiers = target.Modifiers.Concat(new[] { mod }).ToList();
            });

        public void AddOrderModifierItem(decimal amount, IProduct modifier, IProductGroup group, INewOrderStub order, INewOrderCompoundItemComponentStub component) =>
            Record($"AddOrderModifierItem {amount} x '{modifier?.Name}' on component" + (group != null ? $" group '{group.Name}'" : ""), r =>
            {
                r.NewOrder(order);
                var target = r.Get<CompoundComponent>(component);
                var mod = r.Modifier(target.Product, modifier, group, amount);
                target.Modifiers = target.Modifiers.Concat(new[] { mod }).ToList();
            });

        public void AddOrderCombo(Guid id, string name, int amount, decimal price, Guid sourceActionId, Guid programId,
            IReadOnlyDictionary<Guid, IOrderCookingItemStub> items, INewOrderStub order, INewOrderGuestItemStub guest) =>
            Record($"AddOrderCombo '{name}' x{amount} price {price}", r =>
            {
                var o = r.NewOrder(order);
                if (amount <= 0) throw new ArgumentException("Combo amount must be positive.");
                var map = (items ?? new Dictionary<Guid, IOrderCookingItemStub>())
                    .ToDictionary(kv => kv.Key, kv => r.Get<OrderItem>(kv.Value).Id);
                var combo = new ComboItem
                {
                    Id = id, Name = name, Amount = amount, Price = price, SourceActionId = sourceActionId, ProgramId = programId, Items = map
                };
                o.Combos = o.Combos.Concat(new[] { combo }).ToList();
            });

        // ----- payments and discounts -----

        public void AddExternalPaymentItem(decimal sum, bool isProcessed, object paymentAdditionalData, object processedPaymentData, IPaymentType paymentType, INewOrderStub order) =>
            Record($"AddExternalPaymentItem {sum} '{paymentType?.Name}' processed={isProcessed}", r =>
            {
                var o = r.NewOrder(order);
                var type = r.Store.PaymentTypeList.FirstOrDefault(t => t.Id == paymentType?.Id)
                           ?? throw new InvalidOperationException($"Payment type {paymentType?.Id} not found.");
                var payment = new PaymentItem
                {
                    Id = Guid.NewGuid(), PaymentType = type, Sum = sum, IsProcessed = isProcessed, IsExternal = true,
                    AdditionalData = paymentAdditionalData, ProcessedData = processedPaymentData
                };
                o.Payments = o.Payments.Concat(new[] { payment }).ToList();
            });

        public void AddFlexibleSumDiscount(decimal sum, IDiscountType discountType, INewOrderStub order) =>
            Record($"AddFlexibleSumDiscount {sum} '{discountType?.Name}'", r =>
            {
                var o = r.NewOrder(order);
                var type = r.DiscountType(discountType);
                o.Discounts = o.Discounts.Concat(new[] { new DiscountItem { DiscountType = type, Sum = sum } }).ToList();
            });

        public void AddDiscount(IDiscountType discountType, IOrder order) =>
            Record($"AddDiscount '{discountType?.Name}'", r =>
            {
                var type = r.DiscountType(discountType);
                var item = new DiscountItem { DiscountType = type, Percent = type.Percent, Sum = type.Percent.HasValue ? null : type.Sum };
                if (order != null && r.Created.TryGetValue(order.Id, out var created) && created is Order newOrder)
                {
                    newOrder.Discounts = newOrder.Discounts.Concat(new[] { item }).ToList();
                    return;
                }
                var existing = r.Store.OrderList.FirstOrDefault(o => o.Id == order?.Id)
                               ?? throw new InvalidOperationException($"Order {order?.Id} not found.");
                if (existing.Status == OrderStatus.Closed || existing.Status == OrderStatus.Deleted)
                    throw new InvalidOperationException($"Order {existing.Number} is {existing.Status}.");
                r.Later(existing, () => existing.Discounts = existing.Discounts.Concat(new[] { item }).ToList());
            });

        private static decimal PositiveAmount(decimal amount) =>
            amount > 0 ? amount : throw new ArgumentException($"Amount must be positive, not {amount}.");
    }

    /// <summary>What one SubmitChanges did: the stub → entity map, and the orders created or changed.</summary>
    public sealed class SubmitResult : IEditSessionResult
    {
        private readonly List<Action> _later = new List<Action>();

        internal SubmitResult(FrontStore store, User user)
        {
            Store = store;
            User = user;
        }

        internal FrontStore Store { get; }
        internal User User { get; }
        internal Dictionary<Guid, object> Created { get; } = new Dictionary<Guid, object>();
        internal List<Street> NewStreets { get; } = new List<Street>();
        internal List<Client> NewClients { get; } = new List<Client>();
        public List<Order> CreatedOrders { get; } = new List<Order>();
        public List<Order> ChangedOrders { get; } = new List<Order>();

        public TEntity Get<TEntity>(INewEntityStub<TEntity> stub)
        {
            if (stub != null && Created.TryGetValue(stub.Id, out var entity) && entity is TEntity typed)
                return typed;
            throw new InvalidOperationException($"Nothing of type {typeof(TEntity).Name} was created for stub {stub?.Id}.");
        }

        internal int NextOrderNumber() => Store.NextOrderNumber() + CreatedOrders.Count;

        internal int NextDeliveryId() => Store.NextDeliveryId() + CreatedOrders.OfType<DeliveryOrder>().Count();

        internal Order NewOrder(INewOrderStub stub) =>
            stub != null && Created.TryGetValue(stub.Id, out var o) && o is Order order
                ? order
                : throw new InvalidOperationException($"Order stub {stub?.Id} was not created in this edit session.");

        internal DeliveryOrder Delivery(INewDeliveryOrderStub stub) =>
            NewOrder(stub) as DeliveryOrder ?? throw new InvalidOperationException($"Stub {stub?.Id} is not a delivery order.");

        internal T Get<T>(IEntityStub stub) where T : class =>
            stub != null && Created.TryGetValue(stub.Id, out var e) && e is T t
                ? t
                : throw new InvalidOperationException($"Stub {stub?.Id} is not a {typeof(T).Name} of this edit session.");

        internal Product Product(IProduct product) =>
            Store.ProductList.FirstOrDefault(p => p.Id == product?.Id) ?? throw new InvalidOperationException($"Product {product?.Id} not found.");

        internal DiscountType DiscountType(IDiscountType type) =>
            Store.DiscountTypeList.FirstOrDefault(t => t.Id == type?.Id) ?? throw new InvalidOperationException($"Discount type {type?.Id} not found.");

        internal ProductSize Size(Product product, IProductSize size)
        {
            var scale = product.Scale as ProductScale;
            if (size == null)
                return scale?.DefaultSize as ProductSize;
            return scale?.Sizes.FirstOrDefault(s => s.Id == size.Id)
                   ?? throw new InvalidOperationException($"Size {size.Id} is not a size of '{product.Name}'.");
        }

        /// <summary>A modifier must be one the product offers (its own, or its template's, simple or group ones).</summary>
        internal ModifierItem Modifier(Product owner, IProduct modifier, IProductGroup group, decimal amount)
        {
            var mod = Product(modifier);
            if (amount < 0) throw new ArgumentException($"Modifier amount must not be negative, not {amount}.");
            var template = owner.Template as ProductTemplate;
            var simple = owner.SimpleModifiers.Concat(template?.CommonSimpleModifiers ?? new List<ISimpleModifier>())
                .Concat(template?.SplittableSimpleModifiers ?? new List<ISimpleModifier>());
            var groups = owner.GroupModifiers.Concat(template?.CommonGroupModifiers ?? new List<IGroupModifier>())
                .Concat(template?.SplittableGroupModifiers ?? new List<IGroupModifier>());
            var offered = simple.Any(s => s.Product.Id == mod.Id) || groups.Any(g => g.Items.Any(i => i.Product.Id == mod.Id));
            if (!offered)
                throw new InvalidOperationException($"'{mod.Name}' is not a modifier of '{owner.Name}'.");
            var theGroup = group == null ? null : Store.GroupList.FirstOrDefault(g => g.Id == group.Id)
                                                  ?? throw new InvalidOperationException($"Modifier group {group.Id} not found.");
            return new ModifierItem { Id = Guid.NewGuid(), Product = mod, Amount = amount, GroupId = theGroup?.Id, GroupName = theGroup?.Name };
        }

        /// <summary>A change to an existing order, made only when every step succeeded.</summary>
        internal void Later(Order order, Action change)
        {
            _later.Add(change);
            if (!ChangedOrders.Contains(order)) ChangedOrders.Add(order);
        }

        internal void Commit()
        {
            Store.StreetList.AddRange(NewStreets);
            Store.ClientList.AddRange(NewClients);
            Store.OrderList.AddRange(CreatedOrders);
            foreach (var change in _later)
                change();
        }
    }
}
