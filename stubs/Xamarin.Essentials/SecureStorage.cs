// Stand-in for Xamarin.Essentials (not usable off Android): secure storage kept in a JSON file under the
// app data folder (securestorage.json, not encrypted), read on every call and written on every change.
using System;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class SecureStorage
    {
        private static readonly JsonFileStore Store = new JsonFileStore("securestorage.json");

        /// <summary>
        /// The value under the key, or null when there is none.
        /// </summary>
        public static Task<string> GetAsync(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentNullException(nameof(key));
            }

            var node = Store.Get(key);
            string value = node != null && node.GetValueKind() == JsonValueKind.String ? node.GetValue<string>() : null;
            return Task.FromResult(value);
        }

        public static Task SetAsync(string key, string value)
        {
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentNullException(nameof(key));
            }

            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            Store.Set(key, JsonValue.Create(value));
            return Task.CompletedTask;
        }

        public static bool Remove(string key) => Store.Remove(key);

        public static void RemoveAll() => Store.Clear();
    }
}
