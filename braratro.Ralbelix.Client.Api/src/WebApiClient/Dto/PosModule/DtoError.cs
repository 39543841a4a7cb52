/*
 * Error reply shape: a boolean under "response" alongside optional "error" and "errorMessage"
 * strings, each null when its key is absent.
 */
using Newtonsoft.Json;

namespace braratro.Ralbelix.Client.Api.WebApiClient.Dto.PosModule
{
    public class DtoError
    {
        [JsonProperty("response")]
        public bool Response { get; set; }

        [JsonProperty("error")]
        public string? Error { get; set; }

        [JsonProperty("errorMessage")]
        public string? ErrorMessage { get; set; }
    }
}
