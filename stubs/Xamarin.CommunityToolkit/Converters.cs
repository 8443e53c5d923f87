// Stand-in for Xamarin.CommunityToolkit (not served): the value converters that the XAML and code
// use, each usable as a markup extension as in the toolkit.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xamarin.CommunityToolkit.Extensions.Internals;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Xamarin.CommunityToolkit.Extensions.Internals
{
    /// <summary>Lets a converter stand in XAML as a markup extension that gives itself.</summary>
    public abstract class ValueConverterExtension : BindableObject, IMarkupExtension<IValueConverter>
    {
        public IValueConverter ProvideValue(IServiceProvider serviceProvider) => (IValueConverter)this;

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ((IMarkupExtension<IValueConverter>)this).ProvideValue(serviceProvider);
    }
}

namespace Xamarin.CommunityToolkit.Converters
{
    /// <summary>true for false and false for true, both ways.</summary>
    public class InvertedBoolConverter : ValueConverterExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => InverseBool(value);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => InverseBool(value);

        private static bool InverseBool(object value)
        {
            if (value is bool result)
                return !result;

            throw new ArgumentException("Value is not a valid boolean", nameof(value));
        }
    }

    /// <summary>false for null, an empty or a white-space string; true for anything else.</summary>
    public class IsNotNullOrEmptyConverter : ValueConverterExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is string text ? !string.IsNullOrWhiteSpace(text) : value != null;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }

    /// <summary>
    /// true when the enum value is one of TrueValues; with no TrueValues, when it equals the
    /// converter parameter.
    /// </summary>
    public class EnumToBoolConverter : ValueConverterExtension, IValueConverter
    {
        public IList<Enum> TrueValues { get; } = new List<Enum>();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is Enum enumValue))
                throw new ArgumentException("The value should be of type Enum", nameof(value));

            return TrueValues.Count == 0
                ? CompareTwoEnums(enumValue, parameter as Enum)
                : TrueValues.Any(item => CompareTwoEnums(enumValue, item));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();

        private static bool CompareTwoEnums(Enum valueToCheck, Enum referenceValue) =>
            referenceValue != null && valueToCheck.GetType() == referenceValue.GetType() && valueToCheck.Equals(referenceValue);
    }

    public enum MultiBindingCondition
    {
        None,
        All,
        Any
    }

    /// <summary>
    /// Reduces the bound booleans to one: All is true when every value is true, Any when one is,
    /// None when none is.
    /// </summary>
    public class VariableMultiValueConverter : IMultiValueConverter
    {
        public MultiBindingCondition ConditionType { get; set; }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || values.Length == 0)
                return false;

            var bools = values.Select(value => value is bool b && b).ToList();
            switch (ConditionType)
            {
                case MultiBindingCondition.All:
                    return bools.All(b => b);
                case MultiBindingCondition.Any:
                    return bools.Any(b => b);
                default:
                    return bools.All(b => !b);
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }
}
