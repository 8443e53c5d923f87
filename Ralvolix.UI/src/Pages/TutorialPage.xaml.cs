/*
 * A XAML-compiled page tied to the tutorial view model, which MvvmCross presents as an ordinary
 * content page.
 */
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Forms.Views;
using Xamarin.Forms.Xaml;

namespace Ralvolix.UI.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	[MvxContentPagePresentation]
	public partial class TutorialPage : MvxContentPage<global::Ralvolix.Core.ViewModels.Tutorial.TutorialViewModel>
	{
		public TutorialPage()
		{
			// Builds the controls declared in the page's XAML, so they exist before the page is
			// shown.
			InitializeComponent();
		}
	}
}
