/*
 * Reply to adding points with coins returned, nested under "response". It carries a success flag,
 * a transaction id and two coin figures.
 */
using Newtonsoft.Json;

namespace braratro.Ralbelix.Client.Api.WebApiClient.Dto.PosModule
{
    public class DtoAddPointsReturnCoins
    {
        [JsonProperty("response")]
        public ResponseBody Response { get; set; } = null!;

        public class ResponseBody
        {
            [JsonProperty("transactionId")]
            public string TransactionId { get; set; } = null!;

            [JsonProperty("result")]
            public bool Result { get; set; }

            [JsonProperty("coins")]
            public float Coins { get; set; }

            /// <summary>
            /// Held as float, so large values or long fractions are rounded to about seven
            /// significant digits.
            /// </summary>
            [JsonProperty("referralCoins")]
            public float ReferralCoins { get; set; }
        }
    }
}
