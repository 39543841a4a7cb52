/*
 * Reply to adding coins, nested one level under "response": a success flag, the coin figure and an
 * optional transaction id.
 */
using Newtonsoft.Json;

namespace braratro.Ralbelix.Client.Api.WebApiClient.Dto.PosModule
{
    public class DtoAddCoins
    {
        [JsonProperty("response")]
        public ResponseBody Response { get; set; } = null!;

        public class ResponseBody
        {
            [JsonProperty("result")]
            public bool Result { get; set; }

            [JsonProperty("coins")]
            public float Coins { get; set; }

            /// <summary>
            /// Stays null when the key is absent from the reply.
            /// </summary>
            [JsonProperty("transactionId")]
            public string? TransactionId { get; set; }
        }
    }
}
