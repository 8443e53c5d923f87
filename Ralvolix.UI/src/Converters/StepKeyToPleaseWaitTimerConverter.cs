/*
 * Converts a step key into a bool that is true only for "Step7". Every other string, including the
 * explicitly listed "Step14" and "Step9", and any non-string value give false.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Ralvolix.UI.Converters
{
    public class StepKeyToPleaseWaitTimerConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            if (value is string)
            {
                switch ((string)value)
                {
                    case "Step7": return true;
                    case "Step14": return false;
                    case "Step9": return false;
                }
            }
            return false;
        }

        /// <summary>
        /// The converter is one-way; binding back throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture) => throw new
            NotImplementedException();
    }
}
