/*
 * Constructs the onboarding page, an MvvmCross content page typed to its view model, from XAML
 * compiled at build time.
 */
namespace Ralvolix.UI.Pages
{
    using MvvmCross.Forms.Views;
    using Xamarin.Forms.Xaml;
    using Ralvolix.Core.ViewModels.Onboarding;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OnboardingPage : MvxContentPage<OnboardingViewModel>
    {
        public OnboardingPage()
        {
            // Builds the controls declared in the XAML, which stay unset until this call runs.
            InitializeComponent();
        }
    }
}
