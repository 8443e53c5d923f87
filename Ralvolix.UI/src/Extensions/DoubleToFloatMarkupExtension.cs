/*
 * Supplies DoubleValue to XAML as a float.
 */
using System;
using Xamarin.Forms.Xaml;

namespace Ralvolix.UI.Extensions
{
    public class DoubleToFloatMarkupExtension : IMarkupExtension
    {
        public double DoubleValue { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return Convert(DoubleValue);
        }

        private object Convert(object value)
        {
            // Round-trips through current-culture text; if parsing fails the result is 0.
            if (float.TryParse(value.ToString(), out float result))
                return result;

            return float.Parse("0");
        }
    }

}
