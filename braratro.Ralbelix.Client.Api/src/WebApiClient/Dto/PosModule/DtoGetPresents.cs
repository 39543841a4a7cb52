/*
 * Reads the gift list from the array under "response": each Present carries an id, a name, a float
 * cost, a "first" flag and image text taken from the "img" key.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace braratro.Ralbelix.Client.Api.WebApiClient.Dto.PosModule
{
    /// <summary>
    /// The gifts list under "response".
    /// </summary>
    public class DtoGetPresents
    {
        /// <summary>
        /// The null! initializers only quiet nullable warnings; a reply that lacks the key leaves
        /// the property null.
        /// </summary>
        [JsonProperty("response")]
        public List<Present> Response { get; set; } = null!;

        public class Present
        {
            [JsonProperty("id")]
            public string Id { get; set; } = null!;

            [JsonProperty("name")]
            public string Name { get; set; } = null!;

            [JsonProperty("cost")]
            public float Cost { get; set; }

            [JsonProperty("first")]
            public bool First { get; set; }

            [JsonProperty("img")]
            public string Image { get; set; } = null!;
        }
    }
}
