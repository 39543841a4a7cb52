/*
 * Reply bundling a client's marketing data under "response": one object whose four lists hold
 * actions, contests, recurrents and presents. Data is the root type, and the other four nested
 * classes are the element types of its lists. Unlike the separate actions, contests and recurrents
 * replies, every amount here is float. Each list is null when its key is missing.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace braratro.Ralbelix.Client.Api.WebApiClient.Dto.PosModule
{
    public class DtoGetClientMarketing
    {
        [JsonProperty("response")]
        public Data Response { get; set; } = null!;
        /// <summary>
        /// Element of Data.Actions, with the same keys as the actions reply but with coins as
        /// float.
        /// </summary>
        public class DataActions
        {
            [JsonProperty("id")]
            public string Id { get; set; } = null!;

            [JsonProperty("name")]
            public string Name { get; set; } = null!;

            [JsonProperty("description")]
            public string Description { get; set; } = null!;

            /// <summary>
            /// Float here, so fractional coin amounts keep their fraction.
            /// </summary>
            [JsonProperty("coins")]
            public float Coins { get; set; }

            [JsonProperty("rewardType")]
            public string RewardType { get; set; } = null!;

            [JsonProperty("externalId")]
            public string ExternalId { get; set; } = null!;

            [JsonProperty("externalRewardId")]
            public string ExternalRewardId { get; set; } = null!;

            [JsonProperty("rewardDiscount")]
            public string RewardDiscount { get; set; } = null!;
        }

        /// <summary>
        /// Element of Data.Contests. The reward amount is read from "rewardCoins", not "coins".
        /// </summary>
        public class DataContests
        {
            [JsonProperty("id")]
            public string Id { get; set; } = null!;

            [JsonProperty("name")]
            public string Name { get; set; } = null!;

            [JsonProperty("description")]
            public string Description { get; set; } = null!;

            [JsonProperty("rewardType")]
            public string RewardType { get; set; } = null!;

            [JsonProperty("rewardCoins")]
            public float RewardCoins { get; set; }

            [JsonProperty("externalId")]
            public string ExternalId { get; set; } = null!;

            [JsonProperty("externalRewardId")]
            public string ExternalRewardId { get; set; } = null!;

            [JsonProperty("rewardDiscount")]
            public string RewardDiscount { get; set; } = null!;
        }

        /// <summary>
        /// Element of Data.Recurrents, with the same key set as DataActions.
        /// </summary>
        public class DataRecurrents
        {
            [JsonProperty("id")]
            public string Id { get; set; } = null!;

            [JsonProperty("name")]
            public string Name { get; set; } = null!;

            [JsonProperty("description")]
            public string Description { get; set; } = null!;

            [JsonProperty("rewardType")]
            public string RewardType { get; set; } = null!;

            [JsonProperty("coins")]
            public float Coins { get; set; }

            [JsonProperty("externalId")]
            public string ExternalId { get; set; } = null!;

            [JsonProperty("externalRewardId")]
            public string ExternalRewardId { get; set; } = null!;

            [JsonProperty("rewardDiscount")]
            public string RewardDiscount { get; set; } = null!;
        }

        /// <summary>
        /// Element of Data.Presents: a gift with a cost, a first flag, an image value and names in
        /// three languages under name_en, name_ru and name_ee.
        /// </summary>
        public class DataPresents
        {
            [JsonProperty("id")]
            public string Id { get; set; } = null!;

            [JsonProperty("name")]
            public string Name { get; set; } = null!;

            /// <summary>
            /// Cost is float, the same numeric type as the coin amounts in this reply.
            /// </summary>
            [JsonProperty("cost")]
            public float Cost { get; set; }

            [JsonProperty("first")]
            public bool First { get; set; }

            [JsonProperty("img")]
            public string Img { get; set; } = null!;

            /// <summary>
            /// Each language name is a separate key, and there is no fallback between them when one
            /// is missing.
            /// </summary>
            [JsonProperty("name_en")] 
            public string NameEn { get; set; } = null!;
            [JsonProperty("name_ru")] 
            public string NameRu { get; set; } = null!;
            [JsonProperty("name_ee")] 
            public string NameEe { get; set; } = null!;
        }

        /// <summary>
        /// Root object under "response". The four lists are filled independently, so any one may be
        /// empty or null while the others hold items.
        /// </summary>
        public class Data
        {
            [JsonProperty("actions")]
            public List<DataActions> Actions { get; set; } = null!;

            [JsonProperty("contests")]
            public List<DataContests> Contests { get; set; } = null!;

            [JsonProperty("recurrents")]
            public List<DataRecurrents> Recurrents { get; set; } = null!;

            [JsonProperty("presents")]
            public List<DataPresents> Presents { get; set; } = null!;
        }
    }
}
