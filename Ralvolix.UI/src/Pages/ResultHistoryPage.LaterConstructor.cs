/*
 * Sets up the results tab page. The constructor merges shared resource dictionaries, builds the
 * XAML tree, then binds its controls to the view model's result list, paging, selection, refresh,
 * popup and back commands. Pull-to-refresh is turned off while a load is running, and presentation
 * falls back to the tab attribute on the class.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Presenters;
using MvvmCross.Presenters.Attributes;
using MvvmCross.ViewModels;

using Ralvolix.UI.Resources;
using Xamarin.CommunityToolkit.Extensions;
using Ralvolix.Core.ViewModels.ResultHistory;
using System.Security;
using Ralvolix.Core.Models;
using Ralvolix.Core.Requests;
using Xamarin.CommunityToolkit.ObjectModel;

namespace Ralvolix.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [MvxTabbedPagePresentation(TabbedPosition.Tab, WrapInNavigationPage = true, Title = "Results", Icon = "result_history_icon")]
    public partial class ResultHistoryPage : BaseContentPage<ResultHistoryViewModel>, IMvxOverridePresentationAttribute
    {
        public ResultHistoryPage()
        {
            // The dictionaries must be in place before InitializeComponent, since the XAML looks
            // up colours, icons, fonts and styles from them as it builds.
            Resources = new ResourceDictionary();
            Resources.MergedDictionaries.Add(ResourceLoader.ColorDictionary);
            Resources.MergedDictionaries.Add(ResourceLoader.IconDictionary);
            Resources.MergedDictionaries.Add(ResourceLoader.LargeFontDictionary);
            Resources.MergedDictionaries.Add(ResourceLoader.LabelStylesDictionary);
            Resources.MergedDictionaries.Add(ResourceLoader.ButtonStylesDictionary);

            InitializeComponent();

            ResultView.SetBinding(CollectionView.ItemsSourceProperty, static (ResultHistoryViewModel vm) => vm.Results);

            NoConnectionPopupConfirm.SetBinding(Button.CommandProperty, static (ResultHistoryViewModel vm) => vm.NoConnectionPopupConfirmCommand);

            // Reaching the end of the list runs the load command, so results arrive a page at a
            // time as the user scrolls.
            ResultView.SetBinding(CollectionView.RemainingItemsThresholdReachedCommandProperty, static (ResultHistoryViewModel vm) => vm.LoadResultsCommand);
            ResultView.SetBinding(CollectionView.SelectedItemProperty, static (ResultHistoryViewModel vm) => vm.SelectedResult);
            ResultView.SetBinding(CollectionView.SelectionChangedCommandProperty, static (ResultHistoryViewModel vm) => vm.SelectResultToViewCommand);

            refreshView.SetBinding(RefreshView.CommandProperty, static (ResultHistoryViewModel vm) => vm.RefreshResultsCommand);
            // Turns off pull-to-refresh during any running load. For example, Status LoadMore
            // gives false, while any status other than Refresh, PageLoad or LoadMore turns it back
            // on.
            refreshView.SetBinding(RefreshView.IsEnabledProperty, static (ResultHistoryViewModel vm) => vm.Status, 
                converter: new ValueConverter<ResultHistoryStatus, bool>(x => x != ResultHistoryStatus.Refresh && x != ResultHistoryStatus.PageLoad && x != ResultHistoryStatus.LoadMore));

            BackButton.SetBinding(ImageButton.CommandProperty, static (ResultHistoryViewModel vm) => vm.BackCommand);
        }


        /// <summary>
        /// Returning null makes MvvmCross use the MvxTabbedPagePresentation attribute declared on
        /// this class.
        /// </summary>
        public MvxBasePresentationAttribute PresentationAttribute(MvxViewModelRequest request)
        {
            return null;
        }
    }
}
