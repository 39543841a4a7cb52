/*
 * Reply to saving a delivery category: the string found under the JSON key "response".
 */
using Newtonsoft.Json;

namespace braratro.Ralbelix.Client.Api.WebApiClient.Dto.DeliveryModule.DeliverySaveCategory
{
    public class DtoResponseDeliverySaveCategory
    {
        [JsonProperty("response")] public string Response { get; set; } = null!;
    }
}
