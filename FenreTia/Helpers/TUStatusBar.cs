/*
 * A colored spacer for the status-bar area: 20 units tall on iOS and 0 elsewhere, filled with the
 * primary color.
 */
using Plugin.DeviceInfo;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FenreTia.Helpers
{
    public class TUStatusBar : ContentView
    {
        public TUStatusBar()
        {
            this.BackgroundColor = TUColor.Primary;
            this.HeightRequest = CrossDeviceInfo.Current.Platform == Plugin.DeviceInfo.Abstractions.Platform.iOS ? 20 : 0;
        }
    }
}
