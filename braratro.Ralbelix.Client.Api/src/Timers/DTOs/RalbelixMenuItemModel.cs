/*
 * Defines the shape of a single menu item sent to the delivery service, together with its nested
 * modifier groups, options and stock entries. RalbelixMenuService posts lists of these objects as
 * JSON through Newtonsoft, which reads the JsonProperty names; the parallel System.Text.Json
 * attributes give the same keys under that serializer. Untyped arrays such as variants, filters
 * and partner prices are passed through as whatever objects are put in them.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace braratro.Ralbelix.Client.Api.Timers.DTOs
{
    /// <summary>
    /// One item record; most text fields come in three language variants, while lifetime,
    /// conditions, composition and energy value exist only with the _ru suffix.
    /// </summary>
    public class RalbelixMenuItemModel
    {
        [System.Text.Json.Serialization.JsonPropertyName("name_ru")]
        [JsonProperty("name_ru")]
        public string NameRu { get; set; }
        [System.Text.Json.Serialization.JsonPropertyName("name_en")]
        [JsonProperty("name_en")]
        public string NameEn { get; set; }
        /// <summary>
        /// Holds raw bytes; both serializers write a byte array as a base64 string, so the JSON
        /// value is text even though the property is binary. With full logging on,
        /// RalbelixMenuService sets this to null on the caller's objects after it has serialized
        /// the request.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("base64images")]
        [JsonProperty("base64images")]
        public byte[] Base64images { get; set; }
        [System.Text.Json.Serialization.JsonPropertyName("name_ee")]
        [JsonProperty("name_ee")]
        public string NameEe { get; set; }
        [System.Text.Json.Serialization.JsonPropertyName("description_ru")]
        [JsonProperty("description_ru")]
        public string DescriptionRu { get; set; }
        [System.Text.Json.Serialization.JsonPropertyName("description_ee")]
        [JsonProperty("description_ee")]
        public string DescriptionEe { get; set; }
        [System.Text.Json.Serialization.JsonPropertyName("description_en")]
        [JsonProperty("description_en")]
        public string DescriptionEn { get; set; }
        /// <summary>
        /// External image links and tags are string arrays; a null array is written as JSON null,
        /// not as an empty array.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("externalImgUrls")]
        [JsonProperty("externalImgUrls")]
        public string[] ExternalImgUrls { get; set; }
        [System.Text.Json.Serialization.JsonPropertyName("tags")]
        [JsonProperty("tags")]
        public string[] Tags { get; set; }
        /// <summary>
        /// Cost and oldPrice are whole numbers, so a fractional price cannot be stored here without
        /// rounding.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("cost")]
        [JsonProperty("cost")]
        public int Cost { get; set; }
        /// <summary>
        /// Variants, filters and partner prices are object arrays, serialized by each element's
        /// runtime type, so their JSON shape depends only on what is put in them.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("variants")]
        [JsonProperty("variants")]
        public object[] Variants { get; set; }
        [System.Text.Json.Serialization.JsonPropertyName("lifetime_ru")]
        [JsonProperty("lifetime_ru")]
        public string LifetimeRu { get; set; }
        [System.Text.Json.Serialization.JsonPropertyName("conditions_ru")]
        [JsonProperty("conditions_ru")]
        public string ConditionsRu { get; set; }
        [System.Text.Json.Serialization.JsonPropertyName("composition_ru")]
        [JsonProperty("composition_ru")]
        public string CompositionRu { get; set; }
        [System.Text.Json.Serialization.JsonPropertyName("compositionPerWeight_ru")]
        [JsonProperty("compositionPerWeight_ru")]
        public string CompositionPerWeightRu { get; set; }
        [System.Text.Json.Serialization.JsonPropertyName("energyValue_ru")]
        [JsonProperty("energyValue_ru")]
        public string EnergyValueRu { get; set; }
        [System.Text.Json.Serialization.JsonPropertyName("filters")]
        [JsonProperty("filters")]
        public object[] Filters { get; set; }
        [System.Text.Json.Serialization.JsonPropertyName("oldPrice")]
        [JsonProperty("oldPrice")]
        public int OldPrice { get; set; }
        [System.Text.Json.Serialization.JsonPropertyName("hidden")]
        [JsonProperty("hidden")]
        public bool Hidden { get; set; }
        [System.Text.Json.Serialization.JsonPropertyName("partnerPrices")]
        [JsonProperty("partnerPrices")]
        public object[] PartnerPrices { get; set; }
        [System.Text.Json.Serialization.JsonPropertyName("promo")]
        [JsonProperty("promo")]
        public bool Promo { get; set; }
        [System.Text.Json.Serialization.JsonPropertyName("externalId")]
        [JsonProperty("externalId")]
        public string ExternalId { get; set; }
        [System.Text.Json.Serialization.JsonPropertyName("shortAdditional")]
        [JsonProperty("shortAdditional")]
        public string ShortAdditional { get; set; }
        /// <summary>
        /// Ids of constructed categories as plain strings; nothing in this type links them to
        /// RalbelixMenuCategoryModel objects.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("constructedCategories")]
        [JsonProperty("constructedCategories")]
        public string[] ConstructedCategories { get; set; }
        /// <summary>
        /// Item-level modifier groups, distinct from the back-office ProductModifier type.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("modifiers")]
        [JsonProperty("modifiers")]
        public Modifier[] Modifiers { get; set; }
        /// <summary>
        /// Stock per warehouse, one Stockinfo per entry; null when not set.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("stockInfo")]
        [JsonProperty("stockInfo")]
        public List<Stockinfo> StockInfo { get; set; }
        [System.Text.Json.Serialization.JsonPropertyName("shortDescription")]
        [JsonProperty("shortDescription")]
        public string ShortDescription { get; set; }
        [System.Text.Json.Serialization.JsonPropertyName("externalCategoryId")]
        [JsonProperty("externalCategoryId")]
        public string ExternalCategoryId { get; set; }
        [System.Text.Json.Serialization.JsonPropertyName("id")]
        [JsonProperty("id")]
        public string Id { get; set; }
    }

    /// <summary>
    /// A modifier group on a menu item: name, selection flags, min and max counts, and its options.
    /// </summary>
    public class Modifier
    {
        [System.Text.Json.Serialization.JsonPropertyName("name")]
        [JsonProperty("name")]
        public string Name { get; set; }
        [System.Text.Json.Serialization.JsonPropertyName("description")]
        [JsonProperty("description")]
        public string Description { get; set; }
        /// <summary>
        /// Multiple and single are independent flags; the class neither keeps them mutually
        /// exclusive nor ties them to min and max.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("multiple")]
        [JsonProperty("multiple")]
        public bool Multiple { get; set; }
        [System.Text.Json.Serialization.JsonPropertyName("single")]
        [JsonProperty("single")]
        public bool Single { get; set; }
        [System.Text.Json.Serialization.JsonPropertyName("required")]
        [JsonProperty("required")]
        public bool Required { get; set; }
        [System.Text.Json.Serialization.JsonPropertyName("options")]
        [JsonProperty("options")]
        public List<Option> Options { get; set; }
        /// <summary>
        /// Min and max are plain ints that default to 0; no check keeps min at or below max.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("min")]
        [JsonProperty("min")]
        public int Min { get; set; }
        [System.Text.Json.Serialization.JsonPropertyName("max")]
        [JsonProperty("max")]
        public int Max { get; set; }
        [System.Text.Json.Serialization.JsonPropertyName("externalId")]
        [JsonProperty("externalId")]
        public string ExternalId { get; set; }
    }

    /// <summary>
    /// One selectable choice inside a Modifier group; its price is an integer, like the item's
    /// cost.
    /// </summary>
    public class Option
    {
        // Название модификатора
        [System.Text.Json.Serialization.JsonPropertyName("name")]
        [JsonProperty("name")]
        public string Name { get; set; }
        // Цена модификатора
        [System.Text.Json.Serialization.JsonPropertyName("price")]
        [JsonProperty("price")]
        public int Price { get; set; }
        // Уникальный идентификатор модификатора
        [System.Text.Json.Serialization.JsonPropertyName("externalId")]
        [JsonProperty("externalId")]
        public string ExternalId { get; set; }
        /// <summary>
        /// The option has no quantity field; noAmount is the only amount-related value it carries.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("noAmount")]
        [JsonProperty("noAmount")]
        public bool NoAmount { get; set; }
    }

    /// <summary>
    /// Stock of the item in one warehouse; the id property is named ExternalWarehouseId in C# but
    /// is written under the JSON key externalId, the same key the item and option ids use.
    /// </summary>
    public class Stockinfo
    {
        // Уникальный идентификатор склада в Вашей системе.
        [System.Text.Json.Serialization.JsonPropertyName("externalId")]
        [JsonProperty("externalId")]
        public string ExternalWarehouseId { get; set; }
        /// <summary>
        /// A whole-unit stock count; fractional amounts cannot be represented.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("amount")]
        [JsonProperty("amount")]
        public int Amount { get; set; }
    }
}
