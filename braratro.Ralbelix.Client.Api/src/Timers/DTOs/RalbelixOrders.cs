/*
 * Maps a JSON reply whose response array holds delivery orders, each with basket contents and
 * delivery data, read through Newtonsoft.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace braratro.Ralbelix.Client.Api.Timers.DTOs
{
    public class RalbelixOrders
    {
        [JsonProperty("response")]
        public List<RalbelixOrderDTO> Response { get; set; }
    }

    public class RalbelixOrderDTO
    {
        [JsonProperty("basketContent")]
        public BasketContent BasketContent { get; set; }
        [JsonProperty("deliveryData")]
        public DeliveryData DeliveryData { get; set; }
    }

    public class BasketContent
    {
        [JsonProperty("dishes")]
        public List<Dish> Dishes { get; set; }
        [JsonProperty("packages")]
        public List<Package> Packages { get; set; }
        /// <summary>
        /// Gifts reuse the Dish shape, so they carry the same amount, item id, modifiers and size.
        /// </summary>
        [JsonProperty("gifts")]
        public List<Dish> Gifts { get; set; }
    }

    public class Dish
    {
        /// <summary>
        /// Decimal, so fractional quantities such as 0.5 are kept exactly.
        /// </summary>
        [JsonProperty("amount")]
        public decimal Amount { get; set; }
        [JsonProperty("baseItemId")]
        public string BaseItemId { get; set; }
        [JsonProperty("groupModifiers")]
        public List<GroupModifier> GroupModifiers { get; set; }
        [JsonProperty("simpleModifiers")]
        public List<SimpleModifier> SimpleModifiers { get; set; }
        /// <summary>
        /// Nullable, so it stays null when the JSON has no size or a null size; any other value has
        /// to parse as a GUID.
        /// </summary>
        [JsonProperty("size")]
        public Guid? Size { get; set; }
    }

    public class GroupModifier
    {
        [JsonProperty("amount")]
        public int Amount { get; set; }
        /// <summary>
        /// Non-nullable GUIDs: a string that does not parse as a GUID makes deserialization throw.
        /// </summary>
        [JsonProperty("groupId")]
        public Guid GroupId { get; set; }
        [JsonProperty("productId")]
        public Guid ProductId { get; set; }
    }
}
