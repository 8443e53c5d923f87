/*
 * Builds the onboarding carousel's item template: a vertical stack of an image and four labels,
 * each bound by name to a CarouselPageData property.
 */
using MvvmCross.Forms.Views;
using Ralvolix.Core.Models;
using Ralvolix.Core.ViewModels.Onboarding;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralvolix.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OnboardingPage : MvxContentPage<OnboardingViewModel>
    {
        private static DataTemplate CreateCarouselPageTemplate()
        {
            // The factory runs each time the template creates content, so items never share
            // controls.
            return new DataTemplate(() =>
            {
                var image = new Image();
                // Using nameof keeps binding paths in step with renamed properties; paths resolve
                // against each item's binding context.
                image.SetBinding(Image.SourceProperty, nameof(CarouselPageData.Image));

                var secondaryLabel = new Label();
                secondaryLabel.SetBinding(Label.TextProperty, nameof(CarouselPageData.SecondaryText));

                var primaryLabel = new Label();
                primaryLabel.SetBinding(Label.TextProperty, nameof(CarouselPageData.PrimaryText));

                var tertiaryLabel = new Label();
                tertiaryLabel.SetBinding(Label.TextProperty, nameof(CarouselPageData.TertiaryText));

                var quaternaryLabel = new Label();
                quaternaryLabel.SetBinding(Label.TextProperty, nameof(CarouselPageData.QuaternaryText));

                // Child order sets the on-screen order, so the secondary text appears above the
                // primary text.
                return new StackLayout
                {
                    Children = { image, secondaryLabel, primaryLabel, tertiaryLabel, quaternaryLabel }
                };
            });
        }
    }
}
