/*
 * Reads a reseller contact method from JSON. The converter only supports deserialization; any
 * model property using it cannot be serialized.
 */
using System;
using Newtonsoft.Json;
using static FenreTia.Models.Reseller;

namespace FenreTia.Helpers.ResponseConverters
{
	/**
	 * 
	 * This converter converts the string values to the ContactMethod enum values
	 * 
	 */ 
	public class ContactMethodConverter : JsonConverter
	{
		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(string);
		}

		/// <summary>
		/// Lowers the value first, e.g. "WhatsApp" gives WHATSAPP; null, "" or an unrecognized
		/// method give NONE, so reading never fails on the value.
		/// </summary>
		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{

			string str = (string)reader.Value;

			if (!string.IsNullOrEmpty(str))
			{
				var s = str.ToLower();
				switch (s)
				{
					case "phone":
						return ContactMethod.PHONE;
					case "messenger":
						return ContactMethod.MESSENGER;
					case "whatsapp":
						return ContactMethod.WHATSAPP;
					default:
						return ContactMethod.NONE;
				}
			}

			return ContactMethod.NONE;
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			// We will not use this functionality.
			throw new NotSupportedException();
		}
	}
}
