/*
 * Wraps a sort key string, offering three fixed choices through static properties.
 */
using System;
using Newtonsoft.Json;

namespace FenreTia.Models
{
    public class ProductCallSorting
    {
        private ProductCallSorting(String value)
        {
            this.Value = value;
        }

        public String Value { get; set; }

        /// <summary>
        /// Each access builds a new object, so compare Value rather than references when matching a
        /// sort choice.
        /// </summary>
        public static ProductCallSorting Time { get { return new ProductCallSorting("time"); } }
        public static ProductCallSorting Price { get { return new ProductCallSorting("price"); } }
        public static ProductCallSorting Name { get { return new ProductCallSorting("name"); } }
    }
}
