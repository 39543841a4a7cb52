/*
 * Reply to a client lookup, nested under "response": contact details, a coin balance, a visited
 * flag and loyalty level data. Most fields are nullable and stay null when their keys are absent.
 * Telephone is declared non-null, but it is also null if its key is missing.
 */
using Newtonsoft.Json;

namespace braratro.Ralbelix.Client.Api.WebApiClient.Dto.PosModule
{
    public class DtoFindClient
    {
        [JsonProperty("response")]
        public Result Response { get; set; } = null!;

        public class Result
        {
            [JsonProperty("name")]
            public string? Name { get; set; }

            [JsonProperty("email")]
            public string? Email { get; set; }

            [JsonProperty("telephone")]
            public string Telephone { get; set; } = null!;

            [JsonProperty("id")]
            public string? Id { get; set; }

            [JsonProperty("secret")] 
            public string? Secret { get; set; }
            
            [JsonProperty("coins")]
            public float Coins { get; set; }

            [JsonProperty("visited")]
            public bool Visited { get; set; }

            [JsonProperty("level")] 
            public string? Level { get; set; }

            /// <summary>
            /// Nullable int, so a missing or null "percent" gives null rather than zero.
            /// </summary>
            [JsonProperty("percent")] 
            public int? Percent { get; set; }
        }
    }
}
