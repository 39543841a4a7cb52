/*
 * Groups three Resto.Front.Api editor stubs, for a new order, a new delivery order and a guest
 * item, in one internal holder.
 */
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Editors.Stubs;

namespace braratro.Ralbelix.Client.Api.Timers
{
    class RalbelixStubOrder
    {
        internal INewOrderStub OrderStub { get; set; }
        internal INewDeliveryOrderStub DeliveryOrderStub { get; set; }
        internal INewOrderGuestItemStub OrderGuestItemStub { get; set; }
    }
}
