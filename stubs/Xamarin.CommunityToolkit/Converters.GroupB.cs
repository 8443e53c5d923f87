// Stand-in for Xamarin.CommunityToolkit (not served): the one-way base converters that the app's
// converters derive from; they override ConvertFrom.
using System;
using System.Globalization;
using Xamarin.CommunityToolkit.Extensions.Internals;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Converters
{
    /// <summary>Converts a TFrom to a TTo one way; a value of another type is an error.</summary>
    public abstract class BaseConverterOneWay<TFrom, TTo> : ValueConverterExtension, IValueConverter
    {
        public abstract TTo ConvertFrom(TFrom value);

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is TFrom from))
                throw new ArgumentException($"Value needs to be of type {typeof(TFrom)}", nameof(value));
            return ConvertFrom(from);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>As BaseConverterOneWay, but a null value converts to TTo's default without ConvertFrom.</summary>
    public abstract class BaseNullableConverterOneWay<TFrom, TTo> : ValueConverterExtension, IValueConverter
    {
        public abstract TTo ConvertFrom(TFrom value);

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return default(TTo);
            if (!(value is TFrom from))
                throw new ArgumentException($"Value needs to be of type {typeof(TFrom)}", nameof(value));
            return ConvertFrom(from);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
