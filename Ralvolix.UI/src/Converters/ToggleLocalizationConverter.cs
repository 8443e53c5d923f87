/*
 * Chooses between two translation keys based on a bool and translates the chosen key. The values
 * are bound in the order language binder, toggle, key for false, key for true.
 */
using System;
using System.Globalization;
using MvvmCross.Localization;
using Xamarin.Forms;

namespace Ralvolix.UI.Converters
{
    public class ToggleLocalizationConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Any missing or wrongly typed value gives null; the array needs four entries, because
            // values[3] is read once the first three checks pass.
            if (!(values[0] is IMvxLanguageBinder translator) ||
                !(values[1] is bool toggle) ||
                !(values[2] is string valueFalse) ||
                !(values[3] is string valueTrue))
            {
                return null;
            }

            string key = toggle ? valueTrue : valueFalse;

            return translator.GetText(key);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) =>
            throw new NotImplementedException();
    }
}
