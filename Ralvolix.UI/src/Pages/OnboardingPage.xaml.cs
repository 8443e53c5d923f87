/*
 * A XAML-compiled page bound to the onboarding view model, which ignores the back button.
 */
using Ralvolix.Core.ViewModels.Onboarding;
using Ralvolix.UI.Controls;
using MvvmCross.Forms.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralvolix.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OnboardingPage : MvxContentPage<OnboardingViewModel>
    {
        public OnboardingPage ()
        {
            InitializeComponent ();
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the press as handled, so Xamarin.Forms skips its default back
            // navigation.
            return true;
        }
    }
}
