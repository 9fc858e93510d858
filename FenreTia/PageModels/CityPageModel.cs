/*
 * Lets the user pick their city from a picker and, after confirming, sends the choice to the
 * server through the base page model. On appearing it reuses the data service's cities or
 * refreshes them, then focuses the picker. On iOS the model registers itself as the picker's
 * action handler, so the Done button drives OnDoneButtonClicked, while on Android the SelectedCity
 * setter reacts to the binding. Both paths meet in SetDeviceCity, which compares the choice with
 * the cached user city and asks before changing it. A successful update clears cached nearby
 * resellers and pops the page.
 */
using System;
using System.Threading.Tasks;
using FenreTia.Models;
using FenreTia.Pages;
using FenreTia.Services;
using Plugin.Clipboard;
using Evdelia.Views.TKPicker;
using Xamarin.Forms;

namespace FenreTia.PageModels
{
	public class CityPageModel : BasePageModel, ITKPickerActions
	{
		#region Private properties
		private City _selectedCity;
		private Boolean _selectCityPickerIsFocused;
		private string _selectedCityTitle;
		#endregion

		#region Public properties
		public City SelectedCity
		{
            get
            {
                return _selectedCity;
            }
            set
            {
                _selectedCity = value;

                RaisePropertyChanged(nameof(SelectedCity));

                // changes is done by picker on Android
                if (Xamarin.Forms.Device.RuntimePlatform == Device.Android && value != null)
                {
                    // Null assignments, such as a cleared selection, skip this call so no alert is
                    // raised.
                    SetDeviceCity(_selectedCity);
                }
            }
		}

        public Boolean SelectCityIsFocused
        {
            get
            {
                return _selectCityPickerIsFocused;
            }
            set
            {
                _selectCityPickerIsFocused = value;

                // Each time the picker gains focus the title is reset to the prompt; losing focus
                // leaves the last title in place.
                if (value)
                {
                    this.SelectCityTitle = "Tocca per selezionare";
                }

                RaisePropertyChanged(nameof(SelectCityIsFocused));
            }
        }

        public string SelectCityTitle {
            get { return _selectedCityTitle; }
            set { _selectedCityTitle = value; RaisePropertyChanged(nameof(SelectCityTitle)); }
        }

		#endregion

		#region Constructor
		public CityPageModel(IRestServices restServices, IDataServices dataServices, ICacheServices cacheServices) : base(restServices, dataServices, cacheServices)
		{
            // The back command pops this page model through CoreMethods.
            this.BackCommand = new Command(async () => await this.CoreMethods.PopPageModel(true));

        }
		#endregion

		#region PickerActions

		/// <summary>
		/// Reached on iOS, where this model is set as the picker's IPickerAction in
		/// ViewIsAppearing; a null selection is ignored.
		/// </summary>
		public void OnDoneButtonClicked(Object selectedItem)
		{
			if (selectedItem != null)
			{
				SetDeviceCity((City)selectedItem);
			}
		}

		#endregion

		#region VC lifecycle callbacks
		protected override void ViewIsAppearing(object sender, EventArgs e)
		{
			base.ViewIsAppearing(sender, e);

            // Cached cities are reused only when the list is non-empty; a null service, a null
            // list or a zero count calls UpdateCities instead.
            if (_dataServices != null && _dataServices.Cities != null && _dataServices.Cities.Count > 0)
            {
                this.Cities = _dataServices.Cities;
            }
            else
            {
                UpdateCities();
            }

            // The cast expects the bound page to be a CityPage that exposes SelectCityPicker.
            CityPage containerPage = (CityPage)this.CurrentPage;

			if (Device.RuntimePlatform == Device.iOS)
			{
				containerPage.SelectCityPicker.IPickerAction = this;
                containerPage.SelectCityPicker.Focus();
			}
			else
			{
				// Siccome l'invoke della picker in modalità responsive su android non funziona se chiamato dal ViewIsAppearing, 
				// occorre chiamarlo con un leggero delay
				Task.Run(async () =>
				{
                    await Task.Delay(500);
                    // Task.Run runs the delay off the UI thread, so Focus has to be marshalled
                    // back to the main thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {
					    containerPage.SelectCityPicker.Focus();
                    });
				});
			}

		}
		#endregion

		#region Managing picker value selection

		/// <summary>
		/// The literal name "Tutte le città" marks the all-cities entry. Choosing it when the
		/// cached UserCity is null or empty only informs the user; otherwise a confirmed choice
		/// sends null to the server. A named city equal to the cached one also only informs, and a
		/// different one is sent after confirmation. Empty or whitespace names match neither branch
		/// and do nothing. Alerts are posted to the main thread because this can be reached from
		/// the property setter.
		/// </summary>
		private void SetDeviceCity(City city)
		{
			if (city == null || city.Name == "Tutte le città")
			{
				if (this.CacheServices.UserCity == null || this.CacheServices.UserCity.Length == 0)
				{
					Device.BeginInvokeOnMainThread(async () =>
					{
						await this.CoreMethods.DisplayAlert(city.Name, "FenreTia è già impostata su \"Tutte le città\"", "Ok");
					});
				}
				else {
					Device.BeginInvokeOnMainThread(async () =>
					{
						var answer = await this.CoreMethods.DisplayAlert("Sei sicuro?", "Scegliendo \"Tutte le città\" verrai notificato per le ricerche salvate relative a tutte le città. Confermi?", "Sì", "No");
                        if (answer)
                        {
                            UpdateCityForUserOnServer(null);
                        }

					});
				}

			}
			else if (!string.IsNullOrWhiteSpace(city.Name))
			{
                Device.BeginInvokeOnMainThread(async () =>
				{
					if (this.CacheServices.UserCity == city.Name)
					{
						await this.CoreMethods.DisplayAlert(city.Name, "La città che hai selezionato è già la tua città", "Ok");
					}
                    else
                    {
						var answer = await this.CoreMethods.DisplayAlert("Sei sicuro?", "Cambiando la città verrai notificato per le ricerche salvate relative alla nuova città. Confermi?", "Sì", "No");
                        if (answer)
                        {
							UpdateCityForUserOnServer(city);
                        }
					}
				});
			}
		}

		/// <summary>
		/// Wraps the base overload with a callback that receives a success flag. On success the
		/// nearby-reseller cache is cleared so those results are not reused after the city change,
		/// then the page is popped on the main thread. A false result leaves the page open.
		/// </summary>
		private void UpdateCityForUserOnServer(City city)
		{
			UpdateCityForUserOnServer(city, (result) =>
			{
				if (result)
				{
					// clear the cached resellers
					_dataServices.NearbyResellers = null;

					Device.BeginInvokeOnMainThread(async () =>
					{

						await CoreMethods.PopPageModel(true, true);
					});
				}
			}, false);
		}
		#endregion
	}
}
