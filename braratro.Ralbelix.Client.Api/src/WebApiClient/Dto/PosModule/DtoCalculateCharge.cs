/*
 * Reply to calculating a charge, nested under "response": a success flag plus coin and referral
 * coin figures.
 */
using Newtonsoft.Json;

namespace braratro.Ralbelix.Client.Api.WebApiClient.Dto.PosModule
{
    public class DtoCalculateCharge
    {
        [JsonProperty("response")]
        public ResponseBody Response { get; set; } = null!;

        public class ResponseBody
        {
            [JsonProperty("result")]
            public bool Result { get; set; }

            /// <summary>
            /// Both coin figures are float and keep about seven significant digits.
            /// </summary>
            [JsonProperty("coins")]
            public float Coins { get; set; }

            [JsonProperty("referralCoins")]
            public float ReferralCoins { get; set; }
        }
    }
}
