/*
 * Describes one menu category sent to the delivery service, with names in three languages, a sort
 * order, external ids and a section link.
 */
using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace braratro.Ralbelix.Client.Api.Timers.DTOs
{
    public class RalbelixMenuCategoryModel
    {
        /// <summary>
        /// Every property has both a System.Text.Json and a Newtonsoft name attribute, so either
        /// serializer reads and writes the same JSON keys.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("name_ru")]
        [JsonProperty("name_ru")]
        public string NameRu { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("name_ee")]
        [JsonProperty("name_ee")]
        public string NameEe { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("name_en")]
        [JsonProperty("name_en")]
        public string NameEn { get; set; }

        /// <summary>
        /// Nullable, so a category without a sort value is written as null rather than 0.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("sort")]
        [JsonProperty("sort")]
        public int? Sort { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("externalId")]
        [JsonProperty("externalId")]
        public string ExternalId { get; set; }

        /// <summary>
        /// Extra external data is carried as one plain string, not as nested JSON.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("externalFields")]
        [JsonProperty("externalFields")]
        public string ExternalFields { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("isAdult")]
        [JsonProperty("isAdult")]
        public bool IsAdult { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("sectionId")]
        [JsonProperty("sectionId")]
        public string SectionId { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("id")]
        [JsonProperty("id")]
        public string Id { get; set; }
    }
}
