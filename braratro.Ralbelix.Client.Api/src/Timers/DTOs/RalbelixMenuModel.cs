/*
 * Bundles the categories and items that RalbelixMenuService uploads in two separate requests,
 * categories first.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace braratro.Ralbelix.Client.Api.Timers.DTOs
{
    public class RalbelixMenuModel
    {
        [JsonProperty("categories")]
        public List<RalbelixMenuCategoryModel> Categories { get; set; }
        [JsonProperty("items")]
        public List<RalbelixMenuItemModel> Items { get; set; }
    }
}
