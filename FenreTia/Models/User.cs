/*
 * The app user's settings and push token, tagged "user_app"; HasCity tells whether a city has been
 * set.
 */
using System;
using Newtonsoft.Json;

namespace FenreTia.Models
{
    public class User : BaseModel
    {
        [JsonProperty("city")]
        public string City { get; set; }

        [JsonProperty("new_prod_notification")]
        public bool NewProdNotification { get; set; }

        [JsonProperty("notification_schedule")]
        public int NotificationSchedule { get; set; }

        [JsonProperty("fcm_token")]
        public string FcmToken { get; set; }

        [JsonProperty("badge_counter")]
        public int? badgeCounter { get; set; }

        public User()
        {
            Id = "";
            Type = "user_app";
        }

        public bool HasCity()
        {
            // Null and empty both give false, while whitespace such as " " counts as a city.
            return City != null && City.Length > 0;
        }
    }
}
