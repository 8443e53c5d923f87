/*
 * Turns the remaining time and the total wait time from a multi-binding into the fraction of the
 * wait still left, returned as a double.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Ralvolix.UI.Converters
{
    public class CanProceedPercentageConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values[0] is TimeSpan timeRemainingBeforeCollectionEnds)
            {
                if (values[1] is TimeSpan totalWaitTime)
                {
                    // TimeSpan division gives a double and the 0 is widened to a double. For
                    // example, 30 s left of 120 s gives 0.25, and zero or negative time left gives
                    // 0.
                    var val = timeRemainingBeforeCollectionEnds <= TimeSpan.Zero ? 0 : timeRemainingBeforeCollectionEnds / totalWaitTime;
                    return val;
                }
            }

            // Reached when either value is not a TimeSpan.
            return 0d;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
