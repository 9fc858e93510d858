using System;
using System.Reflection;
using System.Resources;

namespace FenreTia.Helpers
{
    public static class Language
    {
        /// <summary>
        /// Returns the localized string for the key, or the key itself when no value is found.
        /// </summary>
        public static string Localize(string key)
        {
            // A new manager is built on every call. The base name must match the embedded
            // resource's full name, namespace included.
            var resourceManager = new ResourceManager("FenreTia.Resources.AppResources", typeof(Language).GetTypeInfo().Assembly);

            string result = resourceManager.GetString(key);
            if (String.IsNullOrEmpty(result)) result = key;

            return result;
        }
    }
}
