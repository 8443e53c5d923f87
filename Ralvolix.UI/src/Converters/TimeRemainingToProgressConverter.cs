/*
 * Converts a remaining time (values[0]) and a total length (values[1]) into the fraction of time
 * elapsed, normally between 0.0 and 1.0.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Ralvolix.UI.Converters
{
    public class TimeRemainingToProgressConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType,
            object parameter, CultureInfo culture)
        {
            if (values[0] is TimeSpan && values[1] is TimeSpan)
            {
                var timeRemaining = (TimeSpan)values[0];
                var scanLength = (TimeSpan)values[1];

                // Once the timer overruns into negative time, the result is held at 1.0 so the
                // display shows complete.
                if (timeRemaining < TimeSpan.Zero)
                {
                    return 1.0;
                }

                var progress = scanLength - timeRemaining;

                // Example: a length of 5 minutes with 2 minutes remaining gives 3/5 = 0.6. A
                // remaining time longer than the length gives a negative fraction, and a zero
                // length with zero remaining gives NaN.
                return progress.TotalMilliseconds / scanLength.TotalMilliseconds;
            }
            // If either value is not a TimeSpan, the result is 0.0.
            return 0.0;
        }

        public object[] ConvertBack(object value, Type[] targetTypes,
            object parameter, CultureInfo culture) => throw new
            NotImplementedException();
    }
}
