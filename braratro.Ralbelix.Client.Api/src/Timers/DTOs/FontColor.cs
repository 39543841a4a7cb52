/*
 * Same red, green and blue integer triple as Color, kept as its own type for the fontColor field.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace braratro.Ralbelix.Client.Api.Timers.DTOs
{
    public class FontColor
    {
        [JsonProperty("red")]
        public int Red { get; set; }

        [JsonProperty("green")]
        public int Green { get; set; }

        [JsonProperty("blue")]
        public int Blue { get; set; }
    }
}
