/*
 * Formats a duration in the shortest clock-style form.
 */
using System;

namespace Ralvolix.Core.Extensions
{
    public static class TimeSpanExtensions
    {
        public static string ToShortestTimeString(this TimeSpan timeSpan)
        {
            // Under an hour it prints minutes:seconds, such as 5:07, and otherwise adds hours,
            // such as 1:05:07. The h specifier drops whole days, so 25 hours prints as 1:00:00.
            if (timeSpan < TimeSpan.FromHours(1))
            {
                return timeSpan.ToString(@"m\:ss");
            }
            else
            {
                return timeSpan.ToString(@"h\:mm\:ss");
            }
        }
    }
}
