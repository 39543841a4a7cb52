using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace braratro.Ralbelix.Client.Api.Timers.DTOs
{
    /// <summary>
    /// Delivery part of an incoming order: its id, order type, client, address, payments and
    /// discount.
    /// </summary>
    public class DeliveryData
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("orderTypeId")]
        public Guid? OrderTypeId { get; set; }
        [JsonProperty("clientInfo")]
        public ClientInfo ClientInfo { get; set; }
        [JsonProperty("address")]
        public DeliveryAddress Adress { get; set; }
        [JsonProperty("payments")]
        public List<Payment> Payments { get; set; }
        [JsonProperty("discountSum")]
        public decimal DiscountSum { get; set; }
        [JsonProperty("comment")]
        public string Comment { get; set; }
        [JsonProperty("expectedTime")]
        public string ExpectedTime { get; set; }
    }

    public class ClientInfo
    {
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("phone")]
        public string Phone { get; set; }
    }

    /// <summary>
    /// Free-text address; House, StreetId and RegionId are optional and filled from the text when
    /// absent.
    /// </summary>
    public class DeliveryAddress
    {
        [JsonProperty("address")]
        public string Adress { get; set; }
        [JsonProperty("house")]
        public string House { get; set; }
        [JsonProperty("streetId")]
        public Guid? StreetId { get; set; }
        [JsonProperty("regionId")]
        public Guid? RegionId { get; set; }
        [JsonProperty("building")]
        public string Building { get; set; }
        [JsonProperty("flat")]
        public string Flat { get; set; }
        [JsonProperty("floor")]
        public string Floor { get; set; }
        [JsonProperty("entrance")]
        public string Entrance { get; set; }
    }

    /// <summary>
    /// Amount is in minor units; a payment with no type id is mapped to the "ralbelix" type.
    /// </summary>
    public class Payment
    {
        [JsonProperty("paymentTypeId")]
        public string PaymentTypeId { get; set; }
        [JsonProperty("amount")]
        public long Amount { get; set; }
        [JsonProperty("paid")]
        public bool Paid { get; set; }
    }
}
