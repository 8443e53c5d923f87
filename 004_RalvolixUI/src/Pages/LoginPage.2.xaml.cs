using Ralvolix.Core.ViewModels.Login;
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Forms.Views;

namespace Ralvolix.UI.Pages
{
    [MvxContentPagePresentation(NoHistory = true)]
    public partial class LoginPage : MvxContentPage<LoginViewModel>
    {
    }
}
