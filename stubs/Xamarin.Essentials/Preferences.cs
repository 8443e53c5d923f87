// Stand-in for Xamarin.Essentials (not usable off Android): preferences kept in a JSON file under the
// app data folder (preferences.json), read on every call and written on every change.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        public static bool ContainsKey(string key) => Store(null).ContainsKey(key);

        public static void Remove(string key) => Store(null).Remove(key);

        public static string Get(string key, string defaultValue) => Get(key, defaultValue, null);

        public static void Set(string key, string value) => Set(key, value, null);

        public static void Set(string key, bool value) => Store(null).Set(key, JsonValue.Create(value));

        // The sharedName overloads are the stand-in's own: version tracking keeps its data in a
        // preferences file of its own (preferences.<sharedName>.json).
        internal static string Get(string key, string defaultValue, string sharedName)
        {
            var node = Store(sharedName).Get(key);
            if (node == null)
            {
                return defaultValue;
            }

            return node.GetValueKind() == JsonValueKind.String ? node.GetValue<string>() : node.ToJsonString();
        }

        internal static void Set(string key, string value, string sharedName)
        {
            // As on the device, setting null removes the key.
            if (value == null)
            {
                Store(sharedName).Remove(key);
            }
            else
            {
                Store(sharedName).Set(key, JsonValue.Create(value));
            }
        }

        private static JsonFileStore Store(string sharedName) =>
            new JsonFileStore(string.IsNullOrEmpty(sharedName) ? "preferences.json" : "preferences." + sharedName + ".json");
    }
}
