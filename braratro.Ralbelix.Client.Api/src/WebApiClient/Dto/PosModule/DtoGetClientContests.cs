/*
 * Reply listing a client's contests, shaped like the actions reply except that the reward amount
 * comes from "rewardCoins" rather than "coins". An empty array gives an empty list, and a missing
 * key leaves the list null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace braratro.Ralbelix.Client.Api.WebApiClient.Dto.PosModule
{
    public class DtoGetClientContests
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
            /// This is int here, whereas DataContests in the marketing reply reads the same key as
            /// float.
            /// </summary>
            [JsonProperty("rewardCoins")]
            public int RewardCoins { get; set; }

            [JsonProperty("externalId")]
            public string ExternalId { get; set; } = null!;

            [JsonProperty("externalRewardId")]
            public string ExternalRewardId { get; set; } = null!;

            [JsonProperty("rewardDiscount")]
            public string RewardDiscount { get; set; } = null!;
        }
    }
}
