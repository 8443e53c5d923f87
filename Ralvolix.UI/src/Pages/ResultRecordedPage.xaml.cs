/*
 * Xamarin.Forms page whose XAML layout is compiled at build time and typed to
 * ResultRecordedViewModel through MvvmCross.
 */
using Ralvolix.Core.ViewModels.ResultRecorded;
using MvvmCross.Forms.Views;
using Xamarin.Forms.Xaml;

namespace Ralvolix.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResultRecordedPage : MvxContentPage<ResultRecordedViewModel>
    {
        public ResultRecordedPage()
        {
            // Creates the controls declared in the page's XAML.
            InitializeComponent();
        }
    }
}
