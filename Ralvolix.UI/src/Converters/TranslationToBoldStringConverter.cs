/*
 * Splits a caption (values[0]) on braces into spans that all use the bound Style and Color
 * (values[1], values[2]). Only the pieces equal to the parameter string are made bold. For
 * example, "Tap {Next} to go on" with the parameter "Next" gives three spans with the middle one
 * bold.
 */
using System;
using System.Globalization;
using Ralvolix.Core;
using MvvmCross.Localization;
using Xamarin.Forms;

namespace Ralvolix.UI.Converters
{
    public class TranslationToBoldStringConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns an empty FormattedString when a value is missing or has the wrong type, when
            // the parameter is null or empty, or when more than three values are bound.
            if (!(values[0] is string textCaption) ||
                !(values[1] is Style style) ||
                !(values[2] is Color color) ||
                !(parameter is string stringToColour) ||
                string.IsNullOrEmpty(stringToColour) ||
                values.Length > 3)
            {
                return new FormattedString();
            }

            string[] textStringList = textCaption.Split(new char[] { '{', '}' });

            var formattedString = new FormattedString();
            foreach (var currentString in textStringList)
            {
                var span = new Span { Text = currentString, Style = style };
                if (currentString.Equals(stringToColour))
                {
                    span.FontAttributes = FontAttributes.Bold;
                }
                // Colour is applied to every piece, not only the bold one, so the whole caption
                // shares the bound colour.
                span.TextColor = color;
                formattedString.Spans.Add(span);
            }

            return formattedString;
        }

        /// <summary>
        /// The converter is one-way; binding back throws.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes,
            object parameter, CultureInfo culture) => throw new
            NotImplementedException();
    }
}
