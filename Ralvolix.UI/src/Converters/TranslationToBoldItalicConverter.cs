/*
 * Builds a FormattedString from a caption that is either translated from a key or used literally.
 * The caption is split on braces, and each piece becomes a span in the bound Style. Every span is
 * bold, and a piece that is exactly "Doc" is bold and italic. A bool parameter takes the caption
 * from values[2]: true translates it as a key and false uses it as it is. A string parameter is
 * itself the key to translate.
 */
using System;
using System.Globalization;
using Ralvolix.Core;
using MvvmCross.Localization;
using Xamarin.Forms;

namespace Ralvolix.UI.Converters
{
    public class TranslationToBoldItalicConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns an empty string when the binder or style is missing, or when only two values
            // are bound and the parameter is neither a string nor a bool. Two values with a bool
            // parameter pass this check but find no caption, which yields a single empty span.
            if (!(values[0] is IMvxLanguageBinder translator) ||
                !(values[1] is Style style) ||
                (!(values.Length > 2) && !(parameter is string) && !(parameter is bool)))
            {
                return new FormattedString();
            }

            // Translation key
            string key = string.Empty;

            string textCaption = string.Empty;

            // Check if we have multiple values entered in binding
            if (values.Length > 2)
            {
                // Determine what the third value is

                if (values[2] is string && parameter is bool)
                {
                    bool translate = (bool)parameter;
                    if (translate)
                    {
                        key = (string)values[2];
                        textCaption = translator.GetText(key);
                    }
                    else
                    {
                        textCaption = (string)values[2];
                    }
                }
            }

            // The parameter key is used only when no key came from values[2]; a bool parameter
            // never matches here, so a literal caption is not overwritten.
            if (parameter is string captionParameter && (string.IsNullOrEmpty(key)))
            {
                key = captionParameter;
                textCaption = translator.GetText(key);
            }

            // Braces are removed by the split. For example, "Read the {Doc} first" gives "Read the
            // ", "Doc" and " first", and only the middle piece becomes bold italic; adjacent
            // braces produce empty spans.
            string[] textStringList = textCaption.Split(new char[] {'{', '}'});

            var formattedString = new FormattedString();
            foreach (var currentString in textStringList)
            {
                var span = new Span { Text = currentString, Style = style };
                if (currentString == "Doc")
                {
                    span.FontAttributes = FontAttributes.Bold | FontAttributes.Italic;
                }
                else
                {
                    span.FontAttributes = FontAttributes.Bold;
                }
                formattedString.Spans.Add(span);
            }

            return formattedString;
        }
        /// <summary>
        /// Both ConvertBack overloads throw, so the converter is one-way.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }
}
