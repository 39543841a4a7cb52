/*
 * Holds a red, green and blue integer triple read by Newtonsoft; the value range is not checked.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace braratro.Ralbelix.Client.Api.Timers.DTOs
{
    public class Color
    {
        [JsonProperty("red")]
        public int Red { get; set; }

        [JsonProperty("green")]
        public int Green { get; set; }

        [JsonProperty("blue")]
        public int Blue { get; set; }
    }
}
