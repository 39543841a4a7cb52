/*
 * Request body for saving a delivery category. Each JsonProperty sets the JSON key that is sent,
 * so renaming a C# property leaves the wire format unchanged.
 */
using Newtonsoft.Json;

namespace braratro.Ralbelix.Client.Api.WebApiClient.Dto.DeliveryModule.DeliverySaveCategory
{
    public class DtoRequestDeliverySaveCategory
    {
        [JsonProperty("name_ru")]
        public string NameRu { get; set; } = null!;
        
        [JsonProperty("name_en")]
        public string NameEn { get; set; } = null!;

        [JsonProperty("categoryId")]
        public string CategoryId { get; set; } = null!;

        /// <summary>
        /// This key is written as "ExternalId" with a capital E, unlike the camelCase keys around
        /// it.
        /// </summary>
        [JsonProperty("ExternalId")]
        public string ExternalId { get; set; } = null!;

        [JsonProperty("sort")]
        public int Sort { get; set; }

        [JsonProperty("isAdult")]
        public bool IsAdult { get; set; }

        [JsonProperty("sectionId")]
        public string SectionId { get; set; } = null!;
    }
}
