using System;
using System.Globalization;
using Xamarin.Forms;

namespace Ralvolix.UI.Converters
{
    /// <summary>
    /// Shows a UTC time as a local date or time string in DateTimeFormat ("d", "M", "yyyy", ...);
    /// NoSlash writes the date parts apart with dots instead of slashes. A bindable object, so
    /// that the format can be set or bound in XAML and code.
    /// </summary>
    public class UtcDateTimeToLocalStringConverter : BindableObject, IValueConverter
    {
        public static readonly BindableProperty DateTimeFormatProperty =
            BindableProperty.Create(nameof(DateTimeFormat), typeof(string), typeof(UtcDateTimeToLocalStringConverter), "d");

        public static readonly BindableProperty NoSlashProperty =
            BindableProperty.Create(nameof(NoSlash), typeof(bool), typeof(UtcDateTimeToLocalStringConverter), false);

        public string DateTimeFormat
        {
            get => (string)GetValue(DateTimeFormatProperty);
            set => SetValue(DateTimeFormatProperty, value);
        }

        public bool NoSlash
        {
            get => (bool)GetValue(NoSlashProperty);
            set => SetValue(NoSlashProperty, value);
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            DateTime utc;
            switch (value)
            {
                case DateTime dateTime:
                    utc = dateTime;
                    break;
                case DateTimeOffset offset:
                    utc = offset.UtcDateTime;
                    break;
                default:
                    return string.Empty;
            }

            // A time read back from the database has no kind: it was stored as UTC.
            if (utc.Kind == DateTimeKind.Unspecified)
                utc = DateTime.SpecifyKind(utc, DateTimeKind.Utc);

            var text = utc.ToLocalTime().ToString(string.IsNullOrEmpty(DateTimeFormat) ? "d" : DateTimeFormat, culture ?? CultureInfo.CurrentCulture);
            return NoSlash ? text.Replace('/', '.') : text;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
