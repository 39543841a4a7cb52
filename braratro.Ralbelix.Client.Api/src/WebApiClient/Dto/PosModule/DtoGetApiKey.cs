using Newtonsoft.Json;

namespace braratro.Ralbelix.Client.Api.WebApiClient.Dto.PosModule
{
    /// <summary>
    /// The API key is a single string under "response".
    /// </summary>
    public class DtoGetApiKey
    {
        [JsonProperty("response")]
        public string Response { get; set; } = null!;
    }
}
