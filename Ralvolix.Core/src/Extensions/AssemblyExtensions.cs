/*
 * Recovers a build timestamp embedded after a "+build" marker in the assembly's informational
 * version.
 */
using System;
using System.Globalization;
using System.Reflection;

namespace Ralvolix.Core.Extensions
{
    public static class AssemblyExtensions
    {
        public static DateTime GetBuildDate(this Assembly assembly)
        {
            var attribute = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>();
            if (attribute?.InformationalVersion != null)
            {
                var value = attribute.InformationalVersion;
                var index = value.IndexOf("+build", StringComparison.InvariantCulture);
                // The check index > 0 requires text before the marker. The remainder must be
                // exactly 14 digits in yyyyMMddHHmmss form, or parsing fails.
                if (index > 0)
                {
                    value = value.Substring(index + "+build".Length);
                    if (DateTime.TryParseExact(value, "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out var result))
                    {
                        return result;
                    }
                }
            }

            // Falls back to DateTime.MinValue when the attribute, the marker or the exact format
            // is missing.
            return default;
        }
    }
}
