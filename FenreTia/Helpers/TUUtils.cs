/*
 * Reports whether a string parses as an absolute Uri. Null, relative or malformed input makes the
 * constructor throw, and the method then returns false.
 */
using System;

namespace FenreTia.Helpers
{
    public static class TUUtils
    {
        public static bool IsValidUri(string uri)
        {
            try
            {
                new Uri(uri);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
