/*
 * Stores one string setting under the key settings_key through the Settings plugin. If nothing has
 * been saved, it returns an empty string.
 */
using Plugin.Settings;

namespace FenreTia.Helpers
{
    public static class Settings
    {
        /// <summary>
        /// Reads CrossSettings.Current on every access and keeps no copy of it.
        /// </summary>
        private static Plugin.Settings.Abstractions.ISettings AppSettings
        {
            get { return CrossSettings.Current; }
        }

        #region Setting Constants

        private const string SettingsKey = "settings_key";
        private static readonly string SettingsDefault = string.Empty;

        #endregion

        public static string GeneralSettings
        {
            get { return AppSettings.GetValueOrDefault(SettingsKey, SettingsDefault); }
            set { AppSettings.AddOrUpdateValue(SettingsKey, value); }
        }
    }
}
