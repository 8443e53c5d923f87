/*
 * Adds an entry only when the value is non-null. A duplicate key still throws from Add, just as a
 * plain Add would.
 */
using System.Collections.Generic;

namespace Ralvolix.Core.Extensions
{
    public static class DictionaryExtension
    {
        public static void AddIfNotNull<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            if (value != null)
            {
                dictionary.Add(key, value);
            }
        }
    }
}
