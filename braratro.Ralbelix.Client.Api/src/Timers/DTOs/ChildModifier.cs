/*
 * Defines the second level of the product modifier tree, with the same amount and flag fields as
 * ProductModifier, read by Newtonsoft from JSON keys of the same names.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace braratro.Ralbelix.Client.Api.Timers.DTOs
{
    /// <summary>
    /// Nested modifier inside a ProductModifier; its own children are untyped, so deeper levels stay raw
    /// JSON.
    /// </summary>
    public class ChildModifier
    {
        [JsonProperty("modifier")]
        public string Modifier { get; set; }

        [JsonProperty("deleted")]
        public bool Deleted { get; set; }

        [JsonProperty("defaultAmount")]
        public int DefaultAmount { get; set; }

        [JsonProperty("freeOfChargeAmount")]
        public int FreeOfChargeAmount { get; set; }

        [JsonProperty("minimumAmount")]
        public int MinimumAmount { get; set; }

        [JsonProperty("maximumAmount")]
        public int MaximumAmount { get; set; }

        [JsonProperty("hideIfDefaultAmount")]
        public bool HideIfDefaultAmount { get; set; }

        [JsonProperty("childModifiersHaveMinMaxRestrictions")]
        public bool ChildModifiersHaveMinMaxRestrictions { get; set; }

        [JsonProperty("splittable")]
        public bool Splittable { get; set; }

        /// <summary>
        /// Typed as object, so whatever JSON sits here is kept as a raw token and is never mapped
        /// to ChildModifier again.
        /// </summary>
        [JsonProperty("childModifiers")]
        public object ChildModifiers { get; set; }
    }
}
