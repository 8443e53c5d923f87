namespace Ralvolix.UI.Pages
{
    using Ralvolix.Core.ViewModels.Onboarding;
    using MvvmCross.Forms.Views;
    using Ralvolix.Core.Models;
    using MvvmCross.Logging;
    using System.Runtime.CompilerServices;
    using Xamarin.Forms;
    using Xamarin.Forms.Internals;
    using Xamarin.Forms.Xaml;
    
    
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("Pages/OnboardingPage.xaml")]
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class OnboardingPage : MvxContentPage<OnboardingViewModel>
    {
    }
}
