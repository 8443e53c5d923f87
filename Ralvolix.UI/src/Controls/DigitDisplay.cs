using Ralvolix.Core;
using Xamarin.Forms;

namespace Ralvolix.UI.Controls
{
    /// <summary>
    /// One place of the PIN: a mark once its digit is entered (the digit itself is not shown),
    /// over a line that turns red while IsError is set.
    /// </summary>
    public class DigitDisplay : ContentView
    {
        public const string EnteredMark = "*";
        public const string EmptyMark = "_";

        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(DigitDisplay), null, propertyChanged: OnChanged);

        public static readonly BindableProperty IsErrorProperty =
            BindableProperty.Create(nameof(IsError), typeof(bool), typeof(DigitDisplay), false, propertyChanged: OnChanged);

        private readonly Label _mark;
        private readonly BoxView _line;

        public DigitDisplay()
        {
            _mark = new Label
            {
                FontSize = 28,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = AppColours.DarkishBlue,
                InputTransparent = true
            };
            _line = new BoxView { HeightRequest = 2, VerticalOptions = LayoutOptions.End };
            var layout = new Grid { RowSpacing = 0 };
            layout.Children.Add(_mark);
            layout.Children.Add(_line);
            Content = layout;
            Update();
        }

        /// <summary>The digit at this place, or null or empty while it is not entered.</summary>
        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public bool IsError
        {
            get => (bool)GetValue(IsErrorProperty);
            set => SetValue(IsErrorProperty, value);
        }

        private static void OnChanged(BindableObject bindable, object oldValue, object newValue) => ((DigitDisplay)bindable).Update();

        private void Update()
        {
            _mark.Text = string.IsNullOrEmpty(Text) ? EmptyMark : EnteredMark;
            _line.Color = IsError ? AppColours.BrownishRed : AppColours.DarkishBlue;
        }
    }
}
