using System.Windows.Input;
using Xamarin.Forms;

namespace FenreTia.Renderers
{
	/// <summary>
	/// A list that asks for more items (LoadMoreCommand) when its last item comes into view.
	/// </summary>
	public class LazyLoadingListView : ListView
	{
		public static readonly BindableProperty LoadMoreCommandProperty = BindableProperty.Create("LoadMoreCommand", typeof(ICommand), typeof(LazyLoadingListView));

		public ICommand LoadMoreCommand
		{
			get { return (ICommand)GetValue(LoadMoreCommandProperty); }
			set { SetValue(LoadMoreCommandProperty, value); }
		}

		public LazyLoadingListView(ListViewCachingStrategy cachingStrategy) : base(cachingStrategy)
		{
			ItemAppearing += (sender, e) =>
			{
				// Fires only when the appearing item is the last entry of a non-empty Items, and
				// passes null to the command. Scrolling back to the last row fires it again.
				if (Items.Count > 0 && e.Item == Items[Items.Count - 1] && LoadMoreCommand != null && LoadMoreCommand.CanExecute(null))
				{
					LoadMoreCommand.Execute(null);
				}
			};
		}
	}

	public class FindSearchBar : SearchBar
	{
	}
}
