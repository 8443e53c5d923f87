/*
 * Reads HTTP response streams as raw text or straight into a Json.NET object; each helper disposes
 * the stream through its reader, so a stream is consumed once.
 */
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Ralvolix.Core.ApiServices.Extensions
{
    public static class StreamExtensions
    {
        /// <summary>
        /// Converts a stream to a string.
        /// </summary>
        /// <param name="stream">A stream.</param>
        /// <returns>A string.</returns>
        public static async Task<string> StreamToStringAsync(this Stream stream)
        {
            string content = null;

            // convert stream to string
            if (stream != null)
            {
                // A null stream returns null instead of throwing; otherwise the whole body is read
                // as text.
                using (var sr = new StreamReader(stream))
                {
                    content = await sr.ReadToEndAsync();
                }
            }

            return content;
        }

        public static T DeserializeJsonFromStream<T>(this Stream stream, JsonSerializerSettings settings = null)
        {
            // A null or unreadable stream yields default(T), null for reference types; null
            // settings make JsonSerializer.Create use Json.NET defaults.
            if (stream == null || !stream.CanRead)
                return default(T);

            using (var sr = new StreamReader(stream))
            using (var jtr = new JsonTextReader(sr))
            {
                var js = JsonSerializer.Create(settings);
                var searchResult = js.Deserialize<T>(jtr);
                return searchResult;
            }
        }
    }
}
