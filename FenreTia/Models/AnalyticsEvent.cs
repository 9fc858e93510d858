/*
 * Serializable record of one user interaction sent as JSON. The three nested enums say what
 * happened, what kind of entity it concerns and where it came from. Each enum property is written
 * through its own converter type rather than as a plain number.
 */
using Newtonsoft.Json;
using FenreTia.Helpers.ResponseConverters;

namespace FenreTia.Models
{
    public class AnalyticsEvent : BaseModel
    {
        public enum AnalyticsEventType
        {
            DETAIL_TAP,
            CALL_TAP,
            MESSENGER_TAP,
            WHATSAPP_TAP,
            MAP_TAP,
            MAIL_TAP,
            SHARE_TAP,
            VALUATION
        }

        public enum AnalyticsEventReference
        {
            NONE,
            PRODUCT,
            RESELLER
        }

        public enum AnalyticsEventSource
        {
            APP,
            WEB
        }

        [JsonProperty("event_type")]
        [JsonConverter(typeof(AnalyticsEventTypeConverter))]
        public AnalyticsEventType EventType { get; set; }

        [JsonProperty("reference")]
        [JsonConverter(typeof(AnalyticsEventReferenceConverter))]
        public AnalyticsEventReference Reference { get; set; }

        /// <summary>
        /// Nullable, so an event with no referenced entity can leave it unset.
        /// </summary>
        [JsonProperty("id_reference")]
        public int? IdReference { get; set; }

        [JsonProperty("source")]
        [JsonConverter(typeof(AnalyticsEventSourceConverter))]
        public AnalyticsEventSource Source { get; set; }

        [JsonProperty("user_app")]
        public string IdUserApp { get; set; }

        /// <summary>
        /// Extra payload is held as a string of JSON text, not as a nested object.
        /// </summary>
        [JsonProperty("data")]
        public string JsonData { get; set; }

        public AnalyticsEvent()
        {

        }
    }
}
