/*
 * Reply to a transaction lookup, nested under "response": ids, a phone, a numeric type code,
 * coins, an amount and a time. The time stays a raw string, so any parsing into a date happens
 * outside this type.
 */
using Newtonsoft.Json;

namespace braratro.Ralbelix.Client.Api.WebApiClient.Dto.PosModule
{
    public class DtoFindTransaction
    {
        [JsonProperty("response")]
        public ResponseBody Response { get; set; } = null!;

        public class ResponseBody
        {
            [JsonProperty("id")]
            public string Id { get; set; } = null!;

            [JsonProperty("clientId")]
            public string ClientId { get; set; } = null!;

            [JsonProperty("phone")]
            public string Phone { get; set; } = null!;

            [JsonProperty("type")]
            public int Type { get; set; }

            [JsonProperty("coins")]
            public float Coins { get; set; }

            [JsonProperty("time")]
            public string Time { get; set; } = null!;

            /// <summary>
            /// Amount and coins are float and hold about seven significant digits.
            /// </summary>
            [JsonProperty("amount")]
            public float Amount { get; set; }
        }
    }
}
