/*
 * Reply listing a client's actions: a list under "response" whose elements describe each action
 * and its reward. The key is read as a JSON array. An empty array gives an empty list, while a
 * missing key leaves the list null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace braratro.Ralbelix.Client.Api.WebApiClient.Dto.PosModule
{
    public class DtoGetClientActions
    {
        [JsonProperty("response")]
        public List<ResponseBody> Response { get; set; } = null!;

        public class ResponseBody
        {
            [JsonProperty("id")]
            public string Id { get; set; } = null!;

            [JsonProperty("name")]
            public string Name { get; set; } = null!;

            [JsonProperty("description")]
            public string Description { get; set; } = null!;

            [JsonProperty("rewardType")]
            public string RewardType { get; set; } = null!;

            /// <summary>
            /// Coins is int here, whereas the marketing reply reads the same key as float.
            /// </summary>
            [JsonProperty("coins")]
            public int Coins { get; set; }

            [JsonProperty("externalId")]
            public string ExternalId { get; set; } = null!;

            [JsonProperty("externalRewardId")]
            public string ExternalRewardId { get; set; } = null!;

            [JsonProperty("rewardDiscount")]
            public string RewardDiscount { get; set; } = null!;
        }
    }
}
