/*
 * Reply to giving a contest: a bare boolean under "response", false if the key is missing.
 */
using Newtonsoft.Json;

namespace braratro.Ralbelix.Client.Api.WebApiClient.Dto.PosModule
{
    public class DtoGiveContest
    {
        [JsonProperty("response")]
        public bool Response { get; set; }
    }
}
