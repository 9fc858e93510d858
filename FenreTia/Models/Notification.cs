/*
 * Saved search that the user is notified about: SearchFilter is serialized as param_text and
 * normalized to lower case, and CreateRandom builds a sample entry with Faker text.
 */
using System;
using Faker;
using Newtonsoft.Json;

namespace FenreTia.Models
{
    public class Notification : BaseModel
    {

        private string _searchFilter;

        [JsonProperty("user_app_id")]
        public string UserAppId { get; set; }

        [JsonProperty("param_text")]
        public string SearchFilter { get { return _searchFilter; } set { _searchFilter = value.ToLower(); } }

        [JsonProperty("mute")]
        public bool Mute { get; set; }

        [JsonProperty("seen_at")]
        public DateTime? SeenAt { get; set; }

        [JsonProperty("products_counter")]
        public int ProductsCounter { get; set; }
        public Notification()
        {
            Id = "";
            Type = "notification";
        }

        public static Notification CreateRandom()
        {
            return new Notification
            {
                Id = "12345",
                SearchFilter = Lorem.Characters(100),
                Mute = false
            };
        }


        public override string ToString()
        {
            return string.Format("[Notification: SearchFilter={0}, Mute={1}, SeenAt={2}, ProductsCounter={3}]", SearchFilter, Mute, SeenAt, ProductsCounter);
        }
    }
}
