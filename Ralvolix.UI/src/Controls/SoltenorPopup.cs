/*
 * Builds a message popup in code from a frame that holds a title label, a body label and one
 * button, stacked 20 units apart. Each child binds to this control's own bindable properties, so a
 * page sets Title, Body, CancelButtonText and CancelCommand to fill the popup. The button takes
 * the app's PrimaryButtonStyle when that resource exists. The popup starts invisible and never
 * changes its own visibility; hiding it again is left to CancelCommand or to the page.
 */
using System.Windows.Input;
using Ralvolix.Core;
using Xamarin.Forms;

namespace Ralvolix.UI.Controls
{
    /// <summary>
    /// A framed message popup: title, body and one button that runs CancelCommand. It starts
    /// hidden; the page shows it when it sets the texts.
    /// </summary>
    public class SoltenorPopup : ContentView
    {
        /// <summary>
        /// Defaults to an empty string, so the title label starts blank rather than null.
        /// </summary>
        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create(nameof(Title), typeof(string), typeof(SoltenorPopup), string.Empty);

        public static readonly BindableProperty BodyProperty =
            BindableProperty.Create(nameof(Body), typeof(string), typeof(SoltenorPopup), string.Empty);

        public static readonly BindableProperty CancelButtonTextProperty =
            BindableProperty.Create(nameof(CancelButtonText), typeof(string), typeof(SoltenorPopup), string.Empty);

        public static readonly BindableProperty CancelCommandProperty =
            BindableProperty.Create(nameof(CancelCommand), typeof(ICommand), typeof(SoltenorPopup));

        public SoltenorPopup()
        {
            // Nothing in this class sets IsVisible back to true.
            IsVisible = false;

            var title = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = AppColours.DarkishBlue,
                FontFamily = "SFProSemibold",
                FontSize = 17
            };
            // The binding uses source: this, so the labels follow the popup's own properties
            // whatever its BindingContext is, for example a page's view model.
            title.SetBinding(Label.TextProperty, new Binding(nameof(Title), source: this));

            var body = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = AppColours.DarkGrey,
                FontFamily = "SFProRegular",
                FontSize = 14
            };
            body.SetBinding(Label.TextProperty, new Binding(nameof(Body), source: this));

            var cancel = new Button
            {
                HorizontalOptions = LayoutOptions.Center,
                Padding = new Thickness(30, 0)
            };
            // Only the application's resources are searched. With no current application or no
            // such key, the button keeps its default look; the == true comparison treats the null
            // from a missing Application.Current as false.
            if (Application.Current?.Resources.TryGetValue("PrimaryButtonStyle", out var style) == true)
                cancel.Style = (Style)style;
            cancel.SetBinding(Button.TextProperty, new Binding(nameof(CancelButtonText), source: this));
            // A null CancelCommand leaves the button without an action.
            cancel.SetBinding(Button.CommandProperty, new Binding(nameof(CancelCommand), source: this));

            // The 20-unit side margin keeps the frame off the screen edges, and the 20-unit
            // padding does the same for its content.
            Content = new Frame
            {
                Margin = new Thickness(20, 0),
                Padding = new Thickness(20),
                CornerRadius = 10,
                HasShadow = false,
                BackgroundColor = AppColours.White,
                BorderColor = AppColours.LightBlueGrey,
                Content = new StackLayout
                {
                    Spacing = 20,
                    Children = { title, body, cancel }
                }
            };
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public string Body
        {
            get => (string)GetValue(BodyProperty);
            set => SetValue(BodyProperty, value);
        }

        public string CancelButtonText
        {
            get => (string)GetValue(CancelButtonTextProperty);
            set => SetValue(CancelButtonTextProperty, value);
        }

        public ICommand CancelCommand
        {
            get => (ICommand)GetValue(CancelCommandProperty);
            set => SetValue(CancelCommandProperty, value);
        }
    }
}
