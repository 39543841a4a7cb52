using Newtonsoft.Json;

namespace braratro.Ralbelix.Client.Api.Timers.DTOs
{
    /// <summary>
    /// Status change of a delivery order, with the whole front order serialized as text.
    /// </summary>
    public class RalbelixOrderStatusChangeRequestDTO
    {
        [JsonProperty("orderId")]
        public string OrderId { get; set; }
        [JsonProperty("externalStatusId")]
        public string ExternalStatusId { get; set; }
        [JsonProperty("braratroOrderId")]
        public string BraratroOrderId { get; set; }
        [JsonProperty("braratroOrder")]
        public string BraratroOrder { get; set; }
    }
}
