namespace Ralvolix.UI.Pages
{
	using Ralvolix.Core.ViewModels.ResultDetail;
	using MvvmCross.Forms.Presenters.Attributes;
	using MvvmCross.Forms.Views;
	using Xamarin.CommunityToolkit.Behaviors;
	using Xamarin.Forms.Xaml;

	[XamlCompilation(XamlCompilationOptions.Compile)]
	[MvxContentPagePresentation(WrapInNavigationPage = false)]
	public partial class ResultDetailPage : BaseContentPage<ResultDetailViewModel>
	{
	}
}
