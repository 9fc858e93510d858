using System;
using Xamarin.Forms;

namespace Evdelia.Views.TKPicker
{
	/// <summary>
	/// Receives the picker's Done button (drawn by the iOS renderer).
	/// </summary>
	public interface ITKPickerActions
	{
		/// <summary>
		/// The item arrives as object; the receiver casts it to the picker's item type.
		/// </summary>
		void OnDoneButtonClicked(Object selectedItem);
	}

	public class TKPicker : Picker
	{
		public ITKPickerActions IPickerAction { get; set; }
	}
}
