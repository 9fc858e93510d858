/*
 * Unit tests that call the app's helpers, value converters, JSON converters and model properties
 * directly, without a Device, phone or server.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Evdelia;
using FenreTia.Helpers;
using FenreTia.Helpers.Extensions;
using FenreTia.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace FenreTia.Tests
{
	/// <summary>The app's public helpers, converters and models' computed values.</summary>
	public class HelpersTests
	{
		[Fact]
		public void ToStringParserReadsObjectsArraysAndNestedValues()
		{
			// Braces become objects and parentheses become arrays. Every scalar becomes a string,
			// numbers included, and surrounding quotes are removed.
			Assert.Equal("{\"name\":\"Mario\",\"city\":\"Milano\"}", ToStringParser.ParseFromToString("{\n\tname = \"Mario\";\n\tcity = Milano;\n}").ToString(Formatting.None));
			Assert.Equal("[\"1\",\"2\"]", ToStringParser.ParseFromToString("(1, \"2\")").ToString(Formatting.None));
			Assert.Equal("{\"ids\":[\"3\",\"4\"]}", ToStringParser.ParseFromToString("{ids = (3, 4);}").ToString(Formatting.None));
			Assert.Equal("{\"a\":\"1\",\"b\":[\"2\",\"3\"],\"c\":{\"d\":\"4\",\"e\":\"5\"}}", ToStringParser.ParseFromToString("{a = 1; b = (2, 3); c = {d = 4; e = 5;};}").ToString(Formatting.None));
			// Nesting works inside arrays, and a quoted comma stays part of a single value.
			Assert.Equal("[\"1\",[\"2\",\"3\"],\"x, y\"]", ToStringParser.ParseFromToString("(1, (2, 3), \"x, y\")").ToString(Formatting.None));
			Assert.Equal("plain", (string)ToStringParser.ParseFromToString("plain"));
			// A bare value comes back as a string, with the surrounding tab, semicolon and newline
			// trimmed. Null input gives null.
			Assert.Equal("plain", (string)ToStringParser.ParseFromToString("\tplain;\n"));
			Assert.Null(ToStringParser.ParseFromToString(null));
		}

		[Fact]
		public void StringExtensionTrimsTrailingTagsAndTakesTheRight()
		{
			Assert.Equal("Ciao", "Ciao<br/>".ClearStringFromTags());
			Assert.Equal("Ciao", "Ciao\n".ClearStringFromTags());
			// Only trailing <br/> tags and newlines are removed, repeatedly, and a tag between
			// text is kept.
			Assert.Equal("Ciao", "Ciao<br/>\n<br/><br/>".ClearStringFromTags());
			Assert.Equal("A<br/>B", "A<br/>B".ClearStringFromTags());
			Assert.Equal("lano", "Milano".Right(4));
			// Right returns the whole string when it is shorter than the count, and an empty
			// string for null.
			Assert.Equal("Ro", "Ro".Right(4));
			Assert.Equal("", ((string)null).Right(4));
		}

		[Fact]
		public void LocalizeReadsTheResourcesAndFallsBackToTheKey()
		{
			Assert.Equal("Tutte le città", Language.Localize("EmptyListMessageIfNoCity"));
			// An unknown resource key is returned unchanged.
			Assert.Equal("NoSuchKey", Language.Localize("NoSuchKey"));
		}

		[Fact]
		public void ConvertersInvertBoolsAndFormatDates()
		{
			Assert.Equal(false, new InvertedBoolConverter().Convert(true, typeof(bool), null, CultureInfo.InvariantCulture));
			// A value that is not a bool passes through the inverter untouched.
			Assert.Equal("x", new InvertedBoolConverter().Convert("x", typeof(bool), null, CultureInfo.InvariantCulture));
			var date = new DateTime(2026, 12, 10, 12, 0, 0, DateTimeKind.Utc);
			// The expected text is built with ToLocalTime, so the test holds in any time zone. A
			// null date gives an empty string.
			Assert.Equal(date.ToLocalTime().ToString("dd/MM/yyyy"), new DatetimeToStringConverter().Convert(date, typeof(string), null, CultureInfo.InvariantCulture));
			Assert.Equal(string.Empty, new DatetimeToStringConverter().Convert(null, typeof(string), null, CultureInfo.InvariantCulture));
		}

		[Fact]
		public void JsonConvertersMapContactMethodsAndAnalyticsValues()
		{
			// The contact method is matched regardless of case, and an unknown method maps to
			// NONE.
			Assert.Equal(Reseller.ContactMethod.WHATSAPP, JsonConvert.DeserializeObject<Reseller>("{\"customers_preferred_contact_method\":\"WhatsApp\"}").PreferredContactMethod);
			Assert.Equal(Reseller.ContactMethod.NONE, JsonConvert.DeserializeObject<Reseller>("{\"customers_preferred_contact_method\":\"fax\"}").PreferredContactMethod);

			// The analytics enums are written as lowercase strings and read back to the same
			// values.
			var json = JObject.FromObject(new AnalyticsEvent { EventType = AnalyticsEvent.AnalyticsEventType.SHARE_TAP, Reference = AnalyticsEvent.AnalyticsEventReference.PRODUCT, Source = AnalyticsEvent.AnalyticsEventSource.APP });
			Assert.Equal("share_tap", (string)json["event_type"]);
			Assert.Equal("product", (string)json["reference"]);
			Assert.Equal("app", (string)json["source"]);
			var read = json.ToObject<AnalyticsEvent>();
			Assert.Equal(AnalyticsEvent.AnalyticsEventType.SHARE_TAP, read.EventType);
			Assert.Equal(AnalyticsEvent.AnalyticsEventReference.PRODUCT, read.Reference);
		}

		[Fact]
		public void JsonApiTransformerWrapsModelsAndJoinsIncludedResellers()
		{
			// The JSON:API wrapper takes the model's Id and uses "user_app" as the type.
			var wrapped = JsonApiTransformer.modelToJsonApi(new User { Id = "7", City = "Roma" });
			Assert.Equal("7", wrapped.Data.Id);
			Assert.Equal("user_app", wrapped.Data.Type);

			var products = new JsonApiObjects<Product, Meta, Relationships>
			{
				Data = new List<Data<Product, Meta, Relationships>>
				{
					new Data<Product, Meta, Relationships> { Id = "1", Attributes = new Product { ResellerId = 2 } },
					new Data<Product, Meta, Relationships> { Id = "2", Attributes = new Product { ResellerId = 9 } }
				},
				Included = new List<object> { new Reseller { Id = "1" }, new Reseller { Id = "2", Sign = "Smart Riparo" } }
			};
			// A product is joined to the included reseller whose Id equals its ResellerId as text.
			// Product 2 has ResellerId 9, which matches none, so its Reseller stays null. An empty
			// single object gives null.
			var models = JsonApiTransformer.jsonApiToModels(products);
			Assert.Equal("1", models[0].Id);
			Assert.Equal("Smart Riparo", models[0].Reseller.Sign);
			Assert.Null(models[1].Reseller);
			Assert.Null(JsonApiTransformer.jsonApiToModel(new JsonApiObject<City, Meta, Relationships>()));
		}

		[Fact]
		public void ModelsComputeTheirShownValues()
		{
			var product = new Product { Brand = "Apple", Model = "iPhone X", SalePriceInteger = 32850 };
			Assert.Equal("Apple iPhone X", product.ExtendedName);
			// The price is stored in hundredths: 32850 reads as 328.5, and setting 12.3 stores
			// 1230. A missing price reads as 0.
			Assert.Equal(328.5, product.SalePrice);
			product.SalePrice = 12.3;
			Assert.Equal(1230, product.SalePriceInteger);
			Assert.Equal(0, new Product().SalePrice);

			// The street is followed by a newline, then the locality, " (province)" and " - postal
			// code"; missing parts are left out, but the newline stays.
			Assert.Equal("Via Roma 1\nMilano (MI) - 20100", new Reseller { AddressThoroughfare = "Via Roma 1", AddressLocality = "Milano", Province = "MI", AddressPostalCode = "20100" }.AddressFull);
			Assert.Equal("Via Roma 1\n", new Reseller { AddressThoroughfare = "Via Roma 1" }.AddressFull);
			Assert.Equal("Via Roma 1\nMilano", new Reseller { AddressThoroughfare = "Via Roma 1", AddressLocality = "Milano" }.AddressFull);
			// 15000 hundredths are shown as "150 €", and a missing value as "Sconosciuto".
			Assert.Equal("150 €", new Valuation { ValueInteger = 15000 }.Price);
			Assert.Equal("Sconosciuto", new Valuation().Price);
			Assert.False(new User { City = "" }.HasCity());
			Assert.True(new User { City = "Roma" }.HasCity());
			// The search filter is stored lowercased.
			Assert.Equal("iphone x", new Notification { SearchFilter = "IPHONE X" }.SearchFilter);
			// Sorting models compare by value, so a new instance equals the list's third entry,
			// and different entries are not equal.
			Assert.Equal(UsefulData.SortingList[2], new SortingModel("Prezzo crescente", ProductCallSorting.Price, ProductCallDirection.Asc));
			Assert.NotEqual(UsefulData.SortingList[2], UsefulData.SortingList[3]);
		}

		[Fact]
		public void SmallUtilitiesReadDictionariesAndUris()
		{
			var values = new Dictionary<string, int> { ["a"] = 1 };
			Assert.Equal(1, CollectionUtils.GetValueOrDefault(values, "a"));
			// A missing key gives the type's default, 0 here.
			Assert.Equal(0, CollectionUtils.GetValueOrDefault(values, "b"));
			Assert.True(TUUtils.IsValidUri("https://www.fenretia.example/offerte"));
			Assert.False(TUUtils.IsValidUri("non è un indirizzo"));
			// Free text and null are both rejected as URIs.
			Assert.False(TUUtils.IsValidUri(null));
		}
	}
}
