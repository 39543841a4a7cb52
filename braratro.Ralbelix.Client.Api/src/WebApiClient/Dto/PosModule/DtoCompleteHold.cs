/*
 * Reply to completing a hold, nested under "response": a success flag and an optional transaction
 * id, left null when its key is absent.
 */
using Newtonsoft.Json;

namespace braratro.Ralbelix.Client.Api.WebApiClient.Dto.PosModule
{
    public class DtoCompleteHold
    {
        [JsonProperty("response")]
        public ResponseBody Response { get; set; } = null!;

        public class ResponseBody
        {
            [JsonProperty("result")]
            public bool Result { get; set; }

            [JsonProperty("transactionId")]
            public string? TransactionId { get; set; }
        }
    }
}
