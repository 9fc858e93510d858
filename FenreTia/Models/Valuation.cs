/*
 * Device valuation with its amount and image; Price formats the amount for display.
 */
using System;
using Newtonsoft.Json;

namespace FenreTia.Models
{
    public class Valuation : BaseModel
    {
        [JsonProperty("value")]
        public int? ValueInteger { get; set; }

        /// <summary>
        /// Integer division by 100 drops the remainder: 1999 shows "19 €", and null shows
        /// "Sconosciuto".
        /// </summary>
        [JsonIgnore]
        public string Price { get { return ValueInteger != null ? ValueInteger / 100 + " €" : "Sconosciuto"; } }

        [JsonProperty("image")]
        public string ImageUrl { get; set; }

        public Valuation()
        {
            Id = "";
            Type = "valuation";
        }
    }
}
