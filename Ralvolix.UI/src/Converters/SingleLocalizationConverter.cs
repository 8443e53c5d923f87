/*
 * Translates the key passed as the converter parameter, using the IMvxLanguageBinder supplied as
 * the bound value. It derives from the toolkit's ValueConverterExtension so it can be written
 * inline in XAML as a markup extension.
 */
using System;
using System.Globalization;
using MvvmCross.Localization;
using Xamarin.CommunityToolkit.Extensions.Internals;
using Xamarin.Forms;

namespace Ralvolix.UI.Converters
{
    public class SingleLocalizationConverter : ValueConverterExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns null unless the value is a language binder and the parameter is a string
            // key.
            return !(value is IMvxLanguageBinder translator) || !(parameter is string key) ? 
                null : translator.GetText(key);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
