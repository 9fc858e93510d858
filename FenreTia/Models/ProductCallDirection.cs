/*
 * Direction value for product queries, "asc" or "desc". Each Asc or Desc access returns a new
 * instance, so compare Value rather than the objects.
 */
namespace FenreTia.Models
{
    public class ProductCallDirection
    {
        private ProductCallDirection(string value) { Value = value; }

        public string Value { get; set; }

        public static ProductCallDirection Desc { get { return new ProductCallDirection("desc"); } }

        public static ProductCallDirection Asc { get { return new ProductCallDirection("asc"); } }
    }
}
