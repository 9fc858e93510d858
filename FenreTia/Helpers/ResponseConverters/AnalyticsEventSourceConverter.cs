/*
 * Maps the JSON string of an analytics event source to the AnalyticsEventSource enum and back,
 * using lowercase "app" and "web".
 */
using System;
using Newtonsoft.Json;
using FenreTia.Models;

namespace FenreTia.Helpers.ResponseConverters
{
	public class AnalyticsEventSourceConverter : JsonConverter
	{
		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(string);
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			// Case-insensitive, e.g. "WEB" gives WEB; a null or unknown value returns null rather
			// than a default member, so the property is left null.
			switch (((string)reader.Value)?.ToLower())
			{
				case "app":
					return AnalyticsEvent.AnalyticsEventSource.APP;
				case "web":
					return AnalyticsEvent.AnalyticsEventSource.WEB;
				default:
					return null;
			}
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			switch ((AnalyticsEvent.AnalyticsEventSource)value)
			{
				case AnalyticsEvent.AnalyticsEventSource.APP:
					writer.WriteValue("app");
					break;
				case AnalyticsEvent.AnalyticsEventSource.WEB:
					writer.WriteValue("web");
					break;
			}
		}
	}
}
