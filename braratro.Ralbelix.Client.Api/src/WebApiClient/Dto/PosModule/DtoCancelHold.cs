/*
 * Reply to cancelling a hold: a bare boolean under "response", false if the key is missing.
 */
using Newtonsoft.Json;

namespace braratro.Ralbelix.Client.Api.WebApiClient.Dto.PosModule
{
    public class DtoCancelHold
    {
        [JsonProperty("response")]
        public bool Response { get; set; }
    }
}
