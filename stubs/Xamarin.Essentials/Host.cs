// Stand-in for Xamarin.Essentials (not usable off Android): the settings read from environment
// variables, the device log and the JSON files under the app data folder that the other parts share.
using System;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Settings of the stand-in, read from environment variables each time they are used.
    /// </summary>
    internal static class HostSettings
    {
        public static string Get(string name, string fallback)
        {
            var value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrWhiteSpace(value) ? fallback : value.Trim();
        }

        /// <summary>
        /// Parses a version such as "13" or "1.2.3"; a single number gets ".0" so that it parses.
        /// </summary>
        public static Version ParseVersion(string text)
        {
            if (!string.IsNullOrEmpty(text) && !text.Contains('.'))
            {
                text += ".0";
            }

            return Version.TryParse(text, out var version) ? version : new Version(0, 0);
        }
    }

    /// <summary>
    /// The device log: standard error, each line tagged.
    /// </summary>
    internal static class DeviceLog
    {
        public static void Write(string area, string message)
        {
            Console.Error.WriteLine("[Essentials] " + area + ": " + message);
        }
    }

    /// <summary>
    /// A JSON object kept in a file: read from the file on every call, so that a value written by
    /// another instance or another process is seen, and written back on every change.
    /// </summary>
    internal sealed class JsonFileStore
    {
        private static readonly object Gate = new object();
        private static readonly JsonSerializerOptions WriteOptions = new JsonSerializerOptions { WriteIndented = true };

        private readonly string _fileName;

        public JsonFileStore(string fileName)
        {
            _fileName = fileName;
        }

        private string FilePath => Path.Combine(FileSystem.AppDataDirectory, _fileName);

        public bool ContainsKey(string key)
        {
            lock (Gate)
            {
                return Load().ContainsKey(key);
            }
        }

        /// <summary>
        /// A copy of the value under the key, or null when the key is absent.
        /// </summary>
        public JsonNode Get(string key)
        {
            lock (Gate)
            {
                var values = Load();
                return values.TryGetPropertyValue(key, out var node) && node != null ? node.DeepClone() : null;
            }
        }

        public void Set(string key, JsonNode value)
        {
            lock (Gate)
            {
                var values = Load();
                values[key] = value;
                Save(values);
            }
        }

        public bool Remove(string key)
        {
            lock (Gate)
            {
                var values = Load();
                if (!values.Remove(key))
                {
                    return false;
                }

                Save(values);
                return true;
            }
        }

        public void Clear()
        {
            lock (Gate)
            {
                Save(new JsonObject());
            }
        }

        private JsonObject Load()
        {
            var path = FilePath;
            if (!File.Exists(path))
            {
                return new JsonObject();
            }

            var text = File.ReadAllText(path);
            if (string.IsNullOrWhiteSpace(text))
            {
                return new JsonObject();
            }

            return JsonNode.Parse(text) as JsonObject ?? new JsonObject();
        }

        private void Save(JsonObject values)
        {
            // Written beside the file and then moved over it, so a reader never sees half a file.
            var path = FilePath;
            var temporary = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
            File.WriteAllText(temporary, values.ToJsonString(WriteOptions));
            File.Move(temporary, path, true);
        }
    }
}
