/*
 * Pairs a store id with minimum and maximum balance levels kept untyped, so null or any JSON value
 * passes through.
 */
using Newtonsoft.Json;

namespace braratro.Ralbelix.Client.Api.Timers.DTOs
{
    public class StoreBalanceLevel
    {
        [JsonProperty("storeId")]
        public string StoreId { get; set; }

        [JsonProperty("minBalanceLevel")]
        public object MinBalanceLevel { get; set; }

        [JsonProperty("maxBalanceLevel")]
        public object MaxBalanceLevel { get; set; }
    }
}
