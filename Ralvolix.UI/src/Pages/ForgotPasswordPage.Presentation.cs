/*
 * Declares the forgot-password page, which MvvmCross shows as a content page tied to its view
 * model through the generic base class.
 */
using Ralvolix.Core.ViewModels.ForgotPassword;
using MvvmCross.Forms.Presenters.Attributes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralvolix.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [MvxContentPagePresentation]
    public partial class ForgotPasswordPage : BaseContentPage<ForgotPasswordViewModel>
    {
        public ForgotPasswordPage()
        {
            // Builds the controls declared in the page's XAML, so named elements stay null until
            // this call runs.
            InitializeComponent();
        }
    }
}
