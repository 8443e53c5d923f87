/*
 * Code-behind for a Forms page bound to BufferViewModel, shown without history or animation.
 */
using Ralvolix.Core;
using Ralvolix.Core.ViewModels.Buffer;
using MvvmCross.Forms.Presenters.Attributes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralvolix.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [MvxContentPagePresentation(NoHistory = true, Animated = false)]
    public partial class BufferPage : BaseContentPage<BufferViewModel>
    {
        public BufferPage()
        {
            InitializeComponent();
            // Hides the bar a surrounding NavigationPage would otherwise show.
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
