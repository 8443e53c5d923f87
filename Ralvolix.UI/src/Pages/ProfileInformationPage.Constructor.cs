/*
 * Defines the XAML-compiled Xamarin.Forms page that MvvmCross binds to
 * ProfileInformationViewModel.
 */
using MvvmCross.Forms.Views;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Ralvolix.Core.ViewModels.ProfileInformation;
using Ralvolix.UI.Helpers;
using Ralvolix.Core.Constants.AppSettings;

namespace Ralvolix.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfileInformationPage : MvxContentPage<ProfileInformationViewModel>
    {
        /// <summary>
        /// InitializeComponent builds the controls declared in the page's XAML, so they exist only
        /// after this call.
        /// </summary>
        public ProfileInformationPage() { InitializeComponent(); }
    }
}
