/*
 * Device entry from the server that maps JSON keys such as marca, modello and modelli onto Brand,
 * Model and Models. The constructor starts it with an empty Id and the type tag "modello".
 */
using System;
using Newtonsoft.Json;

namespace FenreTia.Models
{
    public class DeviceModel : BaseModel
    {
        [JsonProperty("label")]
        public string Label { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }

        [JsonProperty("value_short")]
        public string ValueShort { get; set; }

        [JsonProperty("marca")]
        public string Brand { get; set; }

        [JsonProperty("modello")]
        public string Model { get; set; }

        [JsonProperty("flag")]
        public string Flag { get; set; }

        [JsonProperty("image")]
        public string ImageUrl { get; set; }

        /// <summary>
        /// A plain int, so a price missing from the JSON leaves 0.
        /// </summary>
        [JsonProperty("price")]
        public int Price { get; set; }

        [JsonProperty("keywords")]
        public string Keywords { get; set; }

        /// <summary>
        /// Holds a single string, not a list.
        /// </summary>
        [JsonProperty("modelli")]
        public string Models { get; set; }

        public DeviceModel()
        {
            Id = "";
            Type = "modello";
        }
    }
}
