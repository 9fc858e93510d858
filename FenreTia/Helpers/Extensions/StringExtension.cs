using System;

namespace FenreTia.Helpers.Extensions
{
    public static class StringExtension
    {
        /// <summary>
        /// Strips these endings repeatedly, in any mix, and only at the end:
        /// "a&lt;br/&gt;b\n&lt;br/&gt;" → "a&lt;br/&gt;b". Null comes back as null, since Right
        /// gives "" for it.
        /// </summary>
        public static string ClearStringFromTags(this string currentString)
        {
            foreach (var clearAbleTag in new string[]{
                "<br/>",
                "\n",
                "\t",
                "\r"
                })
            {
                var clearAbleTagLength = clearAbleTag.Length;
                if (Right(currentString, clearAbleTagLength).Equals(clearAbleTag))
                {
                    return currentString.Substring(0, currentString.Length - clearAbleTagLength).ClearStringFromTags();
                }
            }
            return currentString;
        }

        /// <summary> 
        /// Gets the right portion of the string
        /// </summary> 
        /// 
        ///<param name="sValue" Type="string">The string to get from</param> 
        /// <param name="iMaxLength" Type="integer">The portion length to get</param> 
        ///<returns>Type="string">The right portion of the string</returns> 
        public static string Right(this string sValue, int iMaxLength)
        {
            // Never returns null. A string no longer than iMaxLength comes back whole.
            if (string.IsNullOrEmpty(sValue))
            {
                sValue = string.Empty;
            }
            else if (sValue.Length > iMaxLength)
            {
                sValue = sValue.Substring(sValue.Length - iMaxLength, iMaxLength);
            }

            return sValue;
        }
    }
}
