/*
 * Model for a city name, created with an empty Id and the type tag "city".
 */
using System;
using Newtonsoft.Json;
namespace FenreTia.Models
{
    public class City : BaseModel
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        public City()
        {
            Id = "";
            Type = "city";
        }
    }
}
