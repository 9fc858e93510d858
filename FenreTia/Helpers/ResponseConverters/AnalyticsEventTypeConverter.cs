/*
 * Maps the JSON string of an analytics event type to the AnalyticsEventType enum and back. Each of
 * the eight members has one lowercase snake_case name, used for both reading and writing.
 */
using System;
using Newtonsoft.Json;
using FenreTia.Models;

namespace FenreTia.Helpers.ResponseConverters
{
	public class AnalyticsEventTypeConverter : JsonConverter
	{
		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(string);
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			// Matching ignores case, e.g. "Call_Tap" gives CALL_TAP. A null value or a name
			// outside the eight cases returns null instead of throwing, so the property is left
			// null.
			switch (((string)reader.Value)?.ToLower())
			{
				case "detail_tap":
					return AnalyticsEvent.AnalyticsEventType.DETAIL_TAP;
				case "call_tap":
					return AnalyticsEvent.AnalyticsEventType.CALL_TAP;
				case "messenger_tap":
					return AnalyticsEvent.AnalyticsEventType.MESSENGER_TAP;
				case "whatsapp_tap":
					return AnalyticsEvent.AnalyticsEventType.WHATSAPP_TAP;
				case "map_tap":
					return AnalyticsEvent.AnalyticsEventType.MAP_TAP;
				case "mail_tap":
					return AnalyticsEvent.AnalyticsEventType.MAIL_TAP;
				case "share_tap":
					return AnalyticsEvent.AnalyticsEventType.SHARE_TAP;
				case "valuation":
					return AnalyticsEvent.AnalyticsEventType.VALUATION;
				default:
					return null;
			}
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			// Each name written here is the same string ReadJson accepts, so every one of the
			// eight members round-trips unchanged.
			switch ((AnalyticsEvent.AnalyticsEventType)value)
			{
				case AnalyticsEvent.AnalyticsEventType.DETAIL_TAP:
					writer.WriteValue("detail_tap");
					break;
				case AnalyticsEvent.AnalyticsEventType.CALL_TAP:
					writer.WriteValue("call_tap");
					break;
				case AnalyticsEvent.AnalyticsEventType.MESSENGER_TAP:
					writer.WriteValue("messenger_tap");
					break;
				case AnalyticsEvent.AnalyticsEventType.WHATSAPP_TAP:
					writer.WriteValue("whatsapp_tap");
					break;
				case AnalyticsEvent.AnalyticsEventType.MAP_TAP:
					writer.WriteValue("map_tap");
					break;
				case AnalyticsEvent.AnalyticsEventType.MAIL_TAP:
					writer.WriteValue("mail_tap");
					break;
				case AnalyticsEvent.AnalyticsEventType.SHARE_TAP:
					writer.WriteValue("share_tap");
					break;
				case AnalyticsEvent.AnalyticsEventType.VALUATION:
					writer.WriteValue("valuation");
					break;
			}
		}
	}
}
