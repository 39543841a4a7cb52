/*
 * Newtonsoft shapes for a combo: Package ties a base product id and an amount to its groups, each
 * PackageGroup holds exactly one Dish under its own id, and PackageMeta adds an optional main
 * course and source action plus a price. SimpleModifier pairs a product id with a whole-number
 * amount.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace braratro.Ralbelix.Client.Api.Timers.DTOs
{
    /// <summary>
    /// A combo: its product, amount, groups with one dish each, and metadata.
    /// </summary>
    public class Package
    {
        [JsonProperty("amount")]
        public decimal Amount { get; set; }
        [JsonProperty("baseItemId")]
        public Guid BaseItemId { get; set; }
        [JsonProperty("groups")]
        public List<PackageGroup> Groups { get; set; }
        [JsonProperty("meta")]
        public PackageMeta Meta { get; set; }
    }

    public class PackageGroup
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }
        [JsonProperty("dish")]
        public Dish Dish { get; set; }
    }

    public class PackageMeta
    {
        [JsonProperty("mainCourseId")]
        public Guid? MainCourseId { get; set; }
        [JsonProperty("sourceActionId")]
        public Guid? SourceActionId { get; set; }
        /// <summary>
        /// Unlike the decimal Amount, the price arrives as text, so any sum that uses it needs it
        /// parsed first.
        /// </summary>
        [JsonProperty("price")]
        public string Price { get; set; }
    }

    public class SimpleModifier
    {
        [JsonProperty("amount")]
        public int Amount { get; set; }
        [JsonProperty("productId")]
        public Guid ProductId { get; set; }
    }
}
