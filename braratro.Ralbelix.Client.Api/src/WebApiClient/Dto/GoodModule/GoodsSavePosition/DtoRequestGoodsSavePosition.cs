using Newtonsoft.Json;

namespace braratro.Ralbelix.Client.Api.WebApiClient.Dto.GoodModule.GoodsSavePosition
{
    /// <summary>
    /// One goods position to save; both fields are required.
    /// </summary>
    public class DtoRequestGoodsSavePosition
    {
        [JsonProperty("name")]
        public string Name { get; set; } = null!;

        [JsonProperty("code")]
        public string Code { get; set; } = null!;
    }
}
