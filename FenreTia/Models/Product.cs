/*
 * Listing model for a product on sale. JSON maps the brand, model, price and shop fields, while
 * ExtendedName, SalePrice and Reseller are computed or set only in code. Prices travel as whole
 * hundredths in SalePriceInteger, and SalePrice converts them to and from a decimal amount.
 * Products sort by Id through IComparable.
 */
using System;
using Faker;
using Newtonsoft.Json;

namespace FenreTia.Models
{
    public class Product : BaseModel, IComparable
    {
        [JsonProperty("brand")]
        public string Brand { get; set; }

        [JsonProperty("model")]
        public string Model { get; set; }

        /// <summary>
        /// A null Brand yields a leading space, e.g. " X".
        /// </summary>
        [JsonIgnore]
        public string ExtendedName { get { return Brand + " " + Model; } }

        [JsonProperty("imei_or_sn")]
        public string ImeiSN { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("sale_price")]
        public int? SalePriceInteger { get; set; }

        [JsonProperty("click_target")]
        public string ClickTarget { get; set; }

        [JsonProperty("color")]
        public string Color { get; set; }

        [JsonIgnore]
        public double SalePrice
        {
            // Hundredths to units: 1999 becomes 19.99; a null price reads as 0.0, the same as a
            // zero price.
            get { return SalePriceInteger.HasValue ? SalePriceInteger.Value / 100.0 : 0.0; }
            // The cast truncates toward zero: 19.999 becomes 1999.9 and is stored as 1999.
            set { SalePriceInteger = (int)(value * 100); }
        }

        [JsonProperty("image_url")]
        public string ImageUrl { get; set; }

        [JsonProperty("customer_city")]
        public string ShopCity { get; set; }

        [JsonProperty("customer_image_url")]
        public string ShopLogoUrl { get; set; }

        [JsonProperty("user_rivenditore_id")]
        public int ResellerId { get; set; }

        [JsonProperty("pretty_url")]
        public string PrettyUrl { get; set; }

        [JsonProperty("badge")]
        public string BadgeCu { get; set; }

        /// <summary>
        /// Ignored by JSON, so it stays null until code assigns it.
        /// </summary>
        [JsonIgnore]
        public Reseller Reseller { get; set; }

        public Product()
        {
            Id = "";
            Type = "product";
        }

        public static Product CreateRandom()
        {
            return new Product
            {
                Brand = Company.Name(),
                Model = Name.First(),
                ImeiSN = "1234567890123456",
                SalePrice = Math.Round((double)(RandomNumber.Next() / 1000000), 2),
                ImageUrl = "https://media.example/images/listings/sample_product.jpg",
                ShopCity = Address.City(),
                ShopLogoUrl = "https://media.example/images/logo_round.png"
            };
        }

        public int CompareTo(object obj)
        {
            // Any other type, null included, throws ArgumentException.
            if (obj is Product == false)
            {
                throw new ArgumentException("Object is not Preson");
            }

            Product p = obj as Product;
            // Plain string comparison of Id, so "10" sorts before "9".
            return this.Id.CompareTo(p.Id);
        }
    }
}
