// Stand-in for Xamarin.CommunityToolkit (not served): the converter that gives a command the item
// of a list's ItemTapped event.
using System;
using System.Globalization;
using Xamarin.CommunityToolkit.Extensions.Internals;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Converters
{
    /// <summary>The tapped item of ItemTappedEventArgs; null for anything else.</summary>
    public class ItemTappedEventArgsConverter : ValueConverterExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value == null ? null
            : value is ItemTappedEventArgs args ? args.Item
            : throw new ArgumentException("Expected value to be of type ItemTappedEventArgs", nameof(value));

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }
}
