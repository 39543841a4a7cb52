/*
 * Reply to a PIN check: an optional string under "response", null when the key is absent.
 */
using Newtonsoft.Json;

namespace braratro.Ralbelix.Client.Api.WebApiClient.Dto.PosModule
{
    public class DtoCheckPin
    {
        [JsonProperty("response")]
        public string? Response { get; set; }
    }
}
