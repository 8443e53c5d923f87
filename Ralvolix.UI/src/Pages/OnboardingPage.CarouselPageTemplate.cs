/*
 * Builds the data template for each onboarding carousel page: a two-row grid with an image on top
 * and a text stack below. The image, the secondary text and the primary text bind to the carousel
 * item. The device model binds to the nearest ancestor whose binding context is an
 * OnboardingViewModel, and it is appended after the secondary text in one formatted label. Label
 * styles are looked up on the page first, then on the application.
 */
using Ralvolix.Core;
using Ralvolix.Core.ViewModels.Onboarding;
using MvvmCross.Forms.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralvolix.UI.Pages
{
    public partial class OnboardingPage : MvxContentPage<OnboardingViewModel>
    {
        private const string LargeLabelStyleKey = "OnboardingLabelStyleLarge";

        private DataTemplate CreateCarouselPageTemplate()
        {
            // The factory runs once for each item the carousel creates, so each page gets its own
            // controls and bindings.
            return new DataTemplate(() =>
            {
                // After the 10-unit bottom margin and the 10-unit row spacing, the star heights
                // split the rest 6:3. For example, a 920-unit page leaves 900 units, giving 600 to
                // the image and 300 to the text.
                var grid = new Grid
                {
                    Margin = new Thickness(0, 0, 0, 10),
                    RowSpacing = 10,
                    RowDefinitions = new RowDefinitionCollection
                    {
                        new RowDefinition { Height = new GridLength(6, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(3, GridUnitType.Star) }
                    }
                };

                var image = new Image
                {
                    Aspect = Aspect.AspectFill,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                image.SetBinding(Image.SourceProperty, "Image");
                grid.Children.Add(image);

                var textStack = new StackLayout
                {
                    Margin = new Thickness(10, 4),
                    Spacing = 10,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                // Row 1 is the lower, 3-star row; the image stays in the default row 0.
                Grid.SetRow(textStack, 1);

                var secondarySpan = new Span();
                secondarySpan.SetBinding(Span.TextProperty, "SecondaryText");

                var deviceModelSpan = new Span { TextColor = AppColours.GreenishTeal };
                // The relative source makes DeviceModel come from the page's view model rather
                // than from the carousel item.
                deviceModelSpan.SetBinding(Span.TextProperty, new Binding(
                    "DeviceModel",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(OnboardingViewModel))));

                var formattedText = new FormattedString();
                formattedText.Spans.Add(secondarySpan);
                formattedText.Spans.Add(deviceModelSpan);

                var secondaryLabel = new Label
                {
                    Style = FindStyle(LargeLabelStyleKey),
                    FormattedText = formattedText
                };
                textStack.Children.Add(secondaryLabel);

                var primaryLabel = new Label
                {
                    Margin = new Thickness(2),
                    Style = FindStyle(LargeLabelStyleKey)
                };
                primaryLabel.SetBinding(Label.TextProperty, "PrimaryText");
                textStack.Children.Add(primaryLabel);

                grid.Children.Add(textStack);
                return grid;
            });
        }

        private Style FindStyle(string key)
        {
            // A key found in the page's resources wins. Otherwise the application dictionary is
            // indexed, which throws if the key is missing there too.
            if (Resources != null && Resources.TryGetValue(key, out var pageValue))
            {
                return (Style)pageValue;
            }

            return (Style)Application.Current.Resources[key];
        }
    }
}
