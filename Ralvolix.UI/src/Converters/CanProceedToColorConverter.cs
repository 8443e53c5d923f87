/*
 * Selects one of two colors supplied in the multi-binding by a boolean flag: values[1] when the
 * flag is true and values[2] otherwise.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Forms;

namespace Ralvolix.UI.Converters
{
    public class CanProceedToColorConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            bool? canProceedC = values[0] as bool?;
            Color? colorWhenTrue = values[1] as Color?;
            Color? colorWhenFalse = values[2] as Color?;

            // The as casts give null for wrong types, so a missing or non-bool flag picks the
            // false color, and a missing color comes back as default(Color).
            return canProceedC.GetValueOrDefault() ? colorWhenTrue.GetValueOrDefault() : colorWhenFalse.GetValueOrDefault();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
