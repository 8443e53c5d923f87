using System;
using System.Globalization;

using MvvmCross.Localization;
using Xamarin.CommunityToolkit.Converters;
using Xamarin.Forms;

namespace Ralvolix.UI.Converters
{
    /// <summary>
    /// Localization converter.
    ///
    /// Converts localization from your App resource files by using binding of language ('Resources.CurrentCulture'),
    /// and result ( 'Greeting' or 'BigText'), into the display text.
    ///
    /// Use <see cref="IMultiValueConverter"/> interface to get data from multiple values ( binding of language, and result )
    /// </summary>
    public class LocalizationConverter : IMultiValueConverter
    {
        /// <summary>
        /// Expects values[0] to be the language binder and values[1] the resource key. Returns null
        /// until both bindings have resolved.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            IMvxLanguageBinder binder = values[0] as IMvxLanguageBinder;

            string resultName = values[1] as string;

            if (binder == null || resultName == null)
            {
                return null;
            }

            // Binding to the culture as well makes the text refresh when the language changes.
            string? displayText = binder.GetText(resultName);

            return displayText;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
