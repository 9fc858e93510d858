/*
 * Adds a dictionary lookup that returns default(V) instead of throwing when the key is absent.
 */
using System.Collections.Generic;

namespace FenreTia.Helpers
{
    public static class CollectionUtils
    {
        public static V GetValueOrDefault<K, V>(this IDictionary<K, V> dictionary, K key)
        {
            V result;
            dictionary.TryGetValue(key, out result);
            return result;
        }
    }
}
