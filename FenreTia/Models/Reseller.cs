/*
 * Reseller profile as returned by the server. Contact channels, shop address and site links map
 * from JSON keys, and FullName and AddressFull are composed from them in code. ContactMethod
 * values go through ContactMethodConverter. createReseller fills only display fields with Faker
 * data and leaves the Id empty.
 */
using System;
using Faker;
using Newtonsoft.Json;
using FenreTia.Helpers.ResponseConverters;

namespace FenreTia.Models
{
    public class Reseller : BaseModel
    {
        /// <summary>
        /// Explicit numbers fix each member's integer value, with NONE as 0, the default for an
        /// unset property.
        /// </summary>
        public enum ContactMethod
        {
            NONE = 0,
            PHONE = 1,
            MESSENGER = 2,
            WHATSAPP = 3
        }

        [JsonProperty("first_name")]
        public string FirstName { get; set; }

        [JsonProperty("last_name")]
        public string LastName { get; set; }

        [JsonProperty("ragione_sociale")]
        public string RagioneSociale { get; set; }

        /// <summary>
        /// Null parts become empty, so with no names it returns a single space.
        /// </summary>
        [JsonIgnore]
        public string FullName { get { return FirstName + " " + LastName; } }

        [JsonProperty("url_fenretia")]
        public string WebsiteUrl { get; set; }

        [JsonProperty("url_valutatore_specifico")]
        public string ValutatoreSpecificoUrl { get; set; }

        [JsonProperty("nickname")]
        public string Nickname { get; set; }

        [JsonProperty("logo_url")]
        public string LogoUrl { get; set; }

        [JsonProperty("address_thoroughfare")]
        public string AddressThoroughfare { get; set; }

        [JsonProperty("address_postal_code")]
        public string AddressPostalCode { get; set; }

        [JsonProperty("address_locality")]
        public string AddressLocality { get; set; }

        [JsonProperty("address_administrative_area")]
        public string Province { get; set; }

        /// <summary>
        /// Street goes on the first line, then the locality with an optional province in
        /// parentheses and an optional postal code after a dash: "A", "B", "C", "12345" gives "A\nB
        /// (C) - 12345"; with an empty province and postal code it is "A\nB".
        /// </summary>
        [JsonIgnore]
        public string AddressFull { get { return AddressThoroughfare + "\n" + AddressLocality + (String.IsNullOrEmpty(Province) ? "" : " (" + Province + ")") + (string.IsNullOrEmpty(AddressPostalCode) ? "" : " - " + AddressPostalCode); } }

        /// <summary>
        /// Coordinates are kept as strings and must be parsed before any numeric use.
        /// </summary>
        [JsonProperty("sale_point_location_latitude")]
        public string Latitude { get; set; }

        [JsonProperty("sale_point_location_longitude")]
        public string Longitude { get; set; }

        [JsonProperty("customers_phone_number")]
        public string Phone { get; set; }

        [JsonProperty("customers_mail")]
        public string Email { get; set; }

        [JsonProperty("customers_messenger_link")]
        public string MessengerLink { get; set; }

        [JsonProperty("customers_whatsapp_number")]
        public string WhatsappNumber { get; set; }

        [JsonProperty("customers_preferred_contact_method")]
        [JsonConverter(typeof(ContactMethodConverter))]
        public ContactMethod PreferredContactMethod { get; set; }

        /// <summary>
        /// A separate flag from the method itself, sent as its own JSON field.
        /// </summary>
        [JsonProperty("customers_preferred_contact_method_is_active")]
        public bool PreferredContactMethodIsActive { get; set; }

        [JsonProperty("sign")]
        public string Sign { get; set; }

        [JsonProperty("disable_descriptions_in_app")]
        public bool DisableDescriptions { get; set; }

        public Reseller()
        {
            Id = "";
            Type = "reseller";
        }

        public static Reseller createReseller()
        {
            return new Reseller
            {
                Sign = Company.Name(),
                LogoUrl = Company.Logo(),
                AddressThoroughfare = Address.StreetAddress(),
                AddressPostalCode = Address.ZipCode(),
                AddressLocality = Address.City()
            };
        }
    }
}
