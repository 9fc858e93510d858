/*
 * Sort option that pairs a display Text with a field and a direction for product queries.
 */
using System;
namespace FenreTia.Models
{
    public class SortingModel
    {
        public string Text { get; set; }

        public ProductCallSorting Sorting { get; set; }

        public ProductCallDirection Direction { get; set; }

        public SortingModel(string _text, ProductCallSorting _productCallSorting, ProductCallDirection _productCallDirection)
        {
            Text = _text;
            Sorting = _productCallSorting;
            Direction = _productCallDirection;
        }

        public override bool Equals(Object obj)
        {
            var item = obj as SortingModel;

            if (item == null)
                return false;

            // Compares the Value strings rather than the objects, because ProductCallDirection
            // hands out a new instance on each access; Sorting and Direction must be non-null on
            // both sides.
            return Text == item.Text && Sorting.Value == item.Sorting.Value && Direction.Value == item.Direction.Value;

        }
    }
}
