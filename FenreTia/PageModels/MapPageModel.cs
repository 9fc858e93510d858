/*
 * Shows a single reseller on a map. Init stores the reseller passed as navigation data, and
 * ViewIsAppearing turns its coordinate strings into a position, drops a labelled pin there and
 * zooms the page's map to it. Init therefore has to run before the view appears.
 */
using System;
using Xamarin.Forms;
using FenreTia.Services;
using FenreTia.Helpers;
using Xamarin.Forms.Maps;
using FenreTia.Pages;
using Plugin.Clipboard;
using System.Globalization;
using FenreTia.Models;

namespace FenreTia.PageModels
{
	public class MapPageModel : BasePageModel
	{
        #region Private properties
        private Reseller _reseller;
        #endregion

        #region Contructor
        public MapPageModel(IRestServices restServices, IDataServices dataServices, ICacheServices cacheServices) : base(restServices, dataServices, cacheServices) 
        {
            this.BackCommand = new Command(async () => await this.CoreMethods.PopPageModel());
        }
        #endregion

        #region Presentation logic
        public override void Init(object initData)
        {
            base.Init(initData);
            _reseller = (Reseller)initData;
        }
        #endregion

        #region Callbacks

        /// <summary>
        /// Called when view is appearing
        /// </summary>
        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            // Coordinates are stored as strings and parsed with the invariant culture, so a value
            // like "45.46" reads with a dot as the decimal separator whatever the device locale; a
            // malformed string makes float.Parse throw.
            Position position = new Position(float.Parse(_reseller.Latitude, CultureInfo.InvariantCulture.NumberFormat), float.Parse(_reseller.Longitude, CultureInfo.InvariantCulture.NumberFormat));

            // create the pin
            var pin = new Pin
            {
                Type = PinType.Place,
                Position = position,
                Label = _reseller.Sign,
                Address = _reseller.AddressFull
            };

            Map shopMap = ((MapPage)CurrentPage).ShopMap;
            // A radius of 0.15 km frames about 150 metres around the shop.
            shopMap.MoveToRegion(MapSpan.FromCenterAndRadius(position, Distance.FromKilometers(0.15)));
            shopMap.Pins.Add(pin);
            shopMap.IsVisible = true;            
        }
        #endregion
    }
}
