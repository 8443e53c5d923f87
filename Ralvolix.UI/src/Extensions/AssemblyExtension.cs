/*
 * Reads an assembly's build time from a timestamp embedded in its informational version attribute.
 */
using System;
using System.Globalization;
using System.Reflection;

namespace Ralvolix.UI.Extensions
{
    public static class AssemblyExtension
    {
        public static DateTime GetBuildDate(this Assembly assembly)
        {
            AssemblyInformationalVersionAttribute? attribute = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>();
            if (attribute?.InformationalVersion != null)
            {
                string value = attribute.InformationalVersion;
                // The text after "+build" must be exactly fourteen digits in yyyyMMddHHmmss order.
                // A marker at position 0 is ignored because the index must be positive.
                int index = value.IndexOf("+build", StringComparison.InvariantCulture);
                if (index > 0)
                {
                    value = value.Substring(index + "+build".Length);
                    if (DateTime.TryParseExact(value, "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime result))
                    {
                        return result;
                    }
                }
            }
            // No attribute, no marker or an unparseable stamp all give default(DateTime), that is
            // DateTime.MinValue.
            return default;
        }
    }
}
