/*
 * Defines the PIN entry page for PinEntryViewModel, presented with NoHistory so it is not kept on
 * the navigation back stack.
 */
using Ralvolix.Core.ViewModels.PinEntry;
using Xamarin.Forms.Xaml;

namespace Ralvolix.UI.Pages
{
    [MvvmCross.Forms.Presenters.Attributes.MvxContentPagePresentation(NoHistory = true)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PinEntryPage : MvvmCross.Forms.Views.MvxContentPage<PinEntryViewModel>
    {
        public PinEntryPage()
        {
            // Builds the page's controls from its XAML, which is compiled at build time.
            InitializeComponent();
        }
    }
}
