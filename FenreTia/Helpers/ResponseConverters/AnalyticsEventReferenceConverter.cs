/*
 * Maps the JSON string of an analytics event reference to the AnalyticsEventReference enum and
 * back. Reading ignores case and never fails: any missing or unknown value becomes NONE.
 */
using System;
using Newtonsoft.Json;
using FenreTia.Models;

namespace FenreTia.Helpers.ResponseConverters
{
	public class AnalyticsEventReferenceConverter : JsonConverter
	{
		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(string);
		}

		/// <summary>
		/// Example: "Reseller" is lowered to "reseller" and gives RESELLER; null, "" or "shop" give
		/// NONE.
		/// </summary>
		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			string str = (string)reader.Value;

			if (!string.IsNullOrEmpty(str))
			{
				var s = str.ToLower();
				switch (s)
				{
					case "product":
						return AnalyticsEvent.AnalyticsEventReference.PRODUCT;
					case "reseller":
						return AnalyticsEvent.AnalyticsEventReference.RESELLER;
					default:
						return AnalyticsEvent.AnalyticsEventReference.NONE;
				}
			}

			return AnalyticsEvent.AnalyticsEventReference.NONE;
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			// NONE is written as "", which ReadJson maps back to NONE, so all three values
			// round-trip.
			switch ((AnalyticsEvent.AnalyticsEventReference)value)
			{
				case AnalyticsEvent.AnalyticsEventReference.PRODUCT:
					writer.WriteValue("product");
					break;
				case AnalyticsEvent.AnalyticsEventReference.RESELLER:
					writer.WriteValue("reseller");
					break;
				case AnalyticsEvent.AnalyticsEventReference.NONE:
					writer.WriteValue("");
					break;
			}
		}
	}
}
