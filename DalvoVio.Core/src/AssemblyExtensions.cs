using System.IO;
using System.Reflection;
using System.Threading.Tasks;

namespace DalvoVio.Core
{
    public static class AssemblyExtensions
    {
        /// <summary>
        /// Text of the embedded resource with the given manifest name, or null when the assembly
        /// has no such resource.
        /// </summary>
        public static async Task<string> GetManifestResourceAsync(this Assembly assembly, string name)
        {
            using (var stream = assembly.GetManifestResourceStream(name))
            {
                if (stream == null)
                    return null;

                using (var reader = new StreamReader(stream))
                {
                    return await reader.ReadToEndAsync().ConfigureAwait(false);
                }
            }
        }
    }
}
