/*
 * Reply to holding coins: an optional string under "response", null when the key is absent.
 */
using Newtonsoft.Json;

namespace braratro.Ralbelix.Client.Api.WebApiClient.Dto.PosModule
{
    public class DtoHoldCoins
    {
        [JsonProperty("response")]
        public string? Response { get; set; }
    }
}
