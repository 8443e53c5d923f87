// Stand-in for Xamarin.CommunityToolkit (not served): the effects' attached properties that the
// XAML and code set. Off device nothing draws them: a host reads them (a tap runs the command).
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Xamarin.CommunityToolkit.Effects
{
    /// <summary>Runs Command with CommandParameter when the view is tapped.</summary>
    public static class TouchEffect
    {
        /// <summary>
        /// Setting Command here only stores the value; unlike the toolkit's TouchEffect, no
        /// property-changed callback adds an effect to the view.
        /// </summary>
        public static readonly BindableProperty CommandProperty =
            BindableProperty.CreateAttached("Command", typeof(ICommand), typeof(TouchEffect), default(ICommand));

        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.CreateAttached("CommandParameter", typeof(object), typeof(TouchEffect), default(object));

        public static ICommand GetCommand(BindableObject bindable) => (ICommand)bindable.GetValue(CommandProperty);

        public static void SetCommand(BindableObject bindable, ICommand value) => bindable.SetValue(CommandProperty, value);

        public static object GetCommandParameter(BindableObject bindable) => bindable.GetValue(CommandParameterProperty);

        public static void SetCommandParameter(BindableObject bindable, object value) => bindable.SetValue(CommandParameterProperty, value);
    }

    /// <summary>The edges of the screen whose safe-area insets a view keeps clear of (iOS only).</summary>
    [TypeConverter(typeof(SafeAreaTypeConverter))]
    public struct SafeArea
    {
        public SafeArea(bool left, bool top, bool right, bool bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public SafeArea(bool uniformSafeArea) : this(uniformSafeArea, uniformSafeArea, uniformSafeArea, uniformSafeArea)
        {
        }

        public bool Left { get; }
        public bool Top { get; }
        public bool Right { get; }
        public bool Bottom { get; }
    }

    /// <summary>"True" for every edge, or "left,top,right,bottom".</summary>
    [TypeConversion(typeof(SafeArea))]
    public class SafeAreaTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var parts = value?.Split(',') ?? Array.Empty<string>();
            // Only one or four values are read here, so a two-value string such as "true,false"
            // throws, while the toolkit reads it as horizontal and vertical.
            if (parts.Length == 1 && bool.TryParse(parts[0].Trim(), out var uniform))
                return new SafeArea(uniform);

            if (parts.Length == 4
                && bool.TryParse(parts[0].Trim(), out var left)
                && bool.TryParse(parts[1].Trim(), out var top)
                && bool.TryParse(parts[2].Trim(), out var right)
                && bool.TryParse(parts[3].Trim(), out var bottom))
                return new SafeArea(left, top, right, bottom);

            throw new InvalidOperationException($"Cannot convert \"{value}\" into {typeof(SafeArea)}");
        }
    }

    public static class SafeAreaEffect
    {
        /// <summary>
        /// As with TouchEffect, setting this only stores the value and adds no effect to the view.
        /// </summary>
        public static readonly BindableProperty SafeAreaProperty =
            BindableProperty.CreateAttached("SafeArea", typeof(SafeArea), typeof(SafeAreaEffect), default(SafeArea));

        public static SafeArea GetSafeArea(BindableObject element) => (SafeArea)element.GetValue(SafeAreaProperty);

        public static void SetSafeArea(BindableObject element, SafeArea value) => element.SetValue(SafeAreaProperty, value);
    }
}
