// Stand-in for MvvmCross.Forms (not served): the language binding. `La.ng="Text Key"` binds the
// element's Text to the text Key of its binding context's TextSource (an IMvxLanguageBinder),
// so the text follows the binding context as it changes. Several bindings are split by ';'.
using System;
using System.Globalization;
using System.Reflection;
using MvvmCross.Localization;
using Xamarin.Forms;

namespace MvvmCross.Forms.Bindings
{
    public static class La
    {
        public static readonly BindableProperty ngProperty =
            BindableProperty.CreateAttached("ng", typeof(string), typeof(La), null, propertyChanged: OnngChanged);

        public static string Getng(BindableObject bindable) => (string)bindable.GetValue(ngProperty);

        public static void Setng(BindableObject bindable, string value) => bindable.SetValue(ngProperty, value);

        private static void OnngChanged(BindableObject bindable, object oldValue, object newValue)
        {
            foreach (var description in ((string)newValue ?? string.Empty).Split(';'))
            {
                // "Target Key": a description without both parts binds nothing.
                var parts = description.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length != 2)
                    continue;

                var property = FindProperty(bindable.GetType(), parts[0])
                    ?? throw new ArgumentException($"{bindable.GetType().Name} has no bindable property {parts[0]} for La.ng \"{newValue}\"");
                bindable.SetBinding(property, new Xamarin.Forms.Binding("TextSource", BindingMode.OneWay, MvxLanguageConverter.Instance, parts[1].Trim()));
            }
        }

        private static BindableProperty FindProperty(Type type, string name)
        {
            for (; type != null; type = type.BaseType)
            {
                var field = type.GetField(name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly);
                if (field?.GetValue(null) is BindableProperty property)
                    return property;
            }

            return null;
        }
    }

    /// <summary>The text of the key given as parameter, from the bound language binder.</summary>
    public class MvxLanguageConverter : IValueConverter
    {
        public static readonly MvxLanguageConverter Instance = new MvxLanguageConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is IMvxLanguageBinder binder && parameter is string key ? binder.GetText(key) : null;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
