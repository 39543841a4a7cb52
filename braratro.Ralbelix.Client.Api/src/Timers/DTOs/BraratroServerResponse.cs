/*
 * Maps one product record from a server's JSON reply onto typed properties through Newtonsoft
 * attributes, using the sibling types for modifiers, colors and store balance levels. Fields typed
 * as object accept any JSON shape, which Newtonsoft keeps as a token or primitive with no further
 * checks. Properties missing from the JSON keep their defaults: null, 0 or false.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace braratro.Ralbelix.Client.Api.Timers.DTOs
{
    public class BraratroServerResponse
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("deleted")]
        public bool Deleted { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("num")]
        public string Num { get; set; }

        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("parent")]
        public string Parent { get; set; }

        /// <summary>
        /// Each entry is a ProductModifier, whose children are ChildModifier records, so two levels
        /// of the modifier tree are typed.
        /// </summary>
        [JsonProperty("modifiers")]
        public List<ProductModifier> Modifiers { get; set; }

        [JsonProperty("taxCategory")]
        public object TaxCategory { get; set; }

        [JsonProperty("category")]
        public string Category { get; set; }

        [JsonProperty("accountingCategory")]
        public string AccountingCategory { get; set; }

        /// <summary>
        /// Color and FontColor have the same three integer channels but are separate types, so one
        /// cannot be assigned to the other's property.
        /// </summary>
        [JsonProperty("color")]
        public Color Color { get; set; }

        [JsonProperty("fontColor")]
        public FontColor FontColor { get; set; }

        [JsonProperty("frontImageId")]
        public string FrontImageId { get; set; }

        [JsonProperty("position")]
        public object Position { get; set; }

        [JsonProperty("modifierSchemaId")]
        public object ModifierSchemaId { get; set; }

        [JsonProperty("mainUnit")]
        public string MainUnit { get; set; }

        [JsonProperty("excludedSections")]
        public object ExcludedSections { get; set; }

        [JsonProperty("defaultSalePrice")]
        public int DefaultSalePrice { get; set; }

        [JsonProperty("placeType")]
        public string PlaceType { get; set; }

        [JsonProperty("defaultIncludedInMenu")]
        public bool DefaultIncludedInMenu { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        /// <summary>
        /// UnitWeight is the only double among the numeric fields here; prices, capacity and loss
        /// percents are all int.
        /// </summary>
        [JsonProperty("unitWeight")]
        public double UnitWeight { get; set; }

        [JsonProperty("unitCapacity")]
        public int UnitCapacity { get; set; }

        /// <summary>
        /// Each entry pairs a store id with minimum and maximum balance levels that stay untyped.
        /// </summary>
        [JsonProperty("storeBalanceLevels")]
        public List<StoreBalanceLevel> StoreBalanceLevels { get; set; }

        /// <summary>
        /// Containers are kept as a list of raw JSON values with no typed shape.
        /// </summary>
        [JsonProperty("containers")]
        public List<object> Containers { get; set; }

        [JsonProperty("productScaleId")]
        public object ProductScaleId { get; set; }

        [JsonProperty("coldLossPercent")]
        public int ColdLossPercent { get; set; }

        [JsonProperty("hotLossPercent")]
        public int HotLossPercent { get; set; }

        [JsonProperty("allergenGroups")]
        public object AllergenGroups { get; set; }

        [JsonProperty("estimatedPurchasePrice")]
        public int EstimatedPurchasePrice { get; set; }

        [JsonProperty("canSetOpenPrice")]
        public bool CanSetOpenPrice { get; set; }

        [JsonProperty("notInStoreMovement")]
        public bool NotInStoreMovement { get; set; }
    }
}
