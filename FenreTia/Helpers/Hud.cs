/*
 * Fetches the platform IHudProvider from DependencyService on first use and keeps it for later
 * calls.
 */
using Evdelia;
using FenreTia.Helpers;
using Xamarin.Forms;

namespace FenreTia.Helpers
{
    public static class Hud
    {
        #region Private Members
        private static IHudProvider _instance;
        #endregion

        #region Public Properties
        /// <summary>
        /// If Get returns null, the lookup is tried again on the next access.
        /// </summary>
        public static IHudProvider Instance => _instance ?? (_instance = DependencyService.Get<IHudProvider>());
        #endregion
    }
}
