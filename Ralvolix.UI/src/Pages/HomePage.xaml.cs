/*
 * Shows HomeViewModel as a tab titled Home, which MvvmCross wraps in its own navigation page, with
 * the page's XAML compiled rather than parsed.
 */
using MvvmCross.Forms.Presenters.Attributes;
using Ralvolix.Core.ViewModels.Home;
using Xamarin.Forms.Xaml;

namespace Ralvolix.UI.Pages
{
    [MvxTabbedPagePresentation(TabbedPosition.Tab, WrapInNavigationPage = true, Title = "Home", Icon = "home_icon")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : BaseContentPage<HomeViewModel>
    {
        public HomePage()
        {
            InitializeComponent();
        }
    }
}
