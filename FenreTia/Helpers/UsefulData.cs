using System.Collections.Generic;
using FenreTia.Models;

namespace FenreTia.Helpers
{
    /// <summary>
    /// SortingList is readonly only as a field. The list and its entries can still be changed, and
    /// every user sees the change. Keep the default order at index 0.
    /// </summary>
    public static class UsefulData
    {
        /// <summary>
        /// The sort choices of the Find page; the first is the server's default order.
        /// </summary>
        public static readonly List<SortingModel> SortingList = new List<SortingModel>
        {
            new SortingModel("Più recenti", ProductCallSorting.Time, ProductCallDirection.Desc),
            new SortingModel("Meno recenti", ProductCallSorting.Time, ProductCallDirection.Asc),
            new SortingModel("Prezzo crescente", ProductCallSorting.Price, ProductCallDirection.Asc),
            new SortingModel("Prezzo decrescente", ProductCallSorting.Price, ProductCallDirection.Desc),
            new SortingModel("Nome A-Z", ProductCallSorting.Name, ProductCallDirection.Asc),
            new SortingModel("Nome Z-A", ProductCallSorting.Name, ProductCallDirection.Desc)
        };
    }
}
