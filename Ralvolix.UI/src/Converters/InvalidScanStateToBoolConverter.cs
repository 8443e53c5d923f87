/*
 * Tells a binding whether a ScanState value is InvalidQr.
 */
using System;
using System.Globalization;
using Ralvolix.Core.Models;
using Xamarin.Forms;

namespace Ralvolix.UI.Converters
{
    public class InvalidScanStateToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null, or a value whose text is empty, returns false before the unboxing cast; any
            // other value must be a boxed ScanState or the cast throws.
            if(string.IsNullOrEmpty(value?.ToString())) return false;

            var scanState = (ScanState)value;
            return scanState == ScanState.InvalidQr;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
