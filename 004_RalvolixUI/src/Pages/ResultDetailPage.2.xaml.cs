namespace Ralvolix.UI.Pages
{
	using Ralvolix.Core.ViewModels.ResultDetail;
	using MvvmCross.Forms.Views;
	using Xamarin.CommunityToolkit.Behaviors;
	using Xamarin.CommunityToolkit.ValueConverters;
	using Xamarin.Forms.Xaml;

	[XamlCompilation(XamlCompilationOptions.Compile)]
	[MvxContentPagePresentation(WrapInNavigationPage = false, CachingVisibleScreens = 6, CachingHiddenScreens = 6)]
	public partial class ResultDetailPage : BaseContentPage<ResultDetailViewModel>
	{
	}
}
