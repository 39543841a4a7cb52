/*
 * Reply to saving goods positions. Under "response" it holds an array, and each element pairs a
 * code with an id.
 */
using Newtonsoft.Json;

namespace braratro.Ralbelix.Client.Api.WebApiClient.Dto.GoodModule.GoodsSavePosition
{
    public class DtoResponseGoodsSavePosition
    {
        [JsonProperty("response")]
        public GoodsUnit[] Response { get; set; } = null!;
    }

    public class GoodsUnit
    {
        [JsonProperty("code")]
        public string Code { get; set; } = null!;

        [JsonProperty("id")]
        public string Id { get; set; } = null!;
    }
}
