using System;
using System.Linq;
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Forms.Views;
using Ralvolix.Core.ViewModels.Tabbed;
using Xamarin.Forms;

namespace Ralvolix.UI.Pages
{
    /// <summary>
    /// The tab bar that a signed-in user comes to. Its tabs are the pages of the view models that
    /// TabbedRootViewModel shows when the page first appears (the dashboard, the results or the
    /// patients, the profile); once they are there, the dashboard's tab is selected.
    /// It replaces the pages before it (NoHistory); the test flow's pages go on top of it.
    /// </summary>
    [MvxTabbedPagePresentation(TabbedPosition.Root, NoHistory = true)]
    public class TabbedRootPage : MvxTabbedPage<TabbedRootViewModel>
    {
        private bool _tabsShown;

        public TabbedRootPage()
        {
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (_tabsShown || ViewModel == null)
                return;
            _tabsShown = true;
            try
            {
                await ViewModel.ShowInitialViewModelsCommand.ExecuteAsync();
            }
            catch (Exception)
            {
                // The view model logs a tab that failed to show; the tabs that did show stay.
            }
            // The tabs come in as their view models are ready; the dashboard's is selected.
            CurrentPage = Children.FirstOrDefault(tab => tab is HomePage || (tab as NavigationPage)?.RootPage is HomePage)
                          ?? Children.FirstOrDefault();
        }
    }
}
