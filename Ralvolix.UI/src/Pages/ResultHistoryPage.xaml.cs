/*
 * Shows the result history for the bound ResultHistoryViewModel through MvvmCross. The page
 * normally appears as a tab wrapped in a navigation page, but view model instances opened from
 * patient selection are shown as a standalone content page instead. Once the view model is set,
 * its NoConnectionInteraction is bound here, so each request shows a popup over an overlay until
 * it is confirmed.
 */
using System;
using Ralvolix.Core.ViewModels.ResultHistory;
using MvvmCross.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Presenters;
using MvvmCross.Presenters.Attributes;
using MvvmCross.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralvolix.UI.Pages
{
    [MvxTabbedPagePresentation(TabbedPosition.Tab, WrapInNavigationPage = true, Title = "Results", Icon = "result_history_icon")]
    public partial class ResultHistoryPage : BaseContentPage<ResultHistoryViewModel>, IMvxOverridePresentationAttribute
    {
        private IMvxInteraction<Action> _noConnectionInteraction;

        public ResultHistoryPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returning null keeps the class-level tab presentation. Only an instance request whose
        /// view model has FromPatientSelection set gets a content page wrapped in navigation.
        /// </summary>
        public MvxBasePresentationAttribute PresentationAttribute(MvxViewModelRequest request)
        {
            if (request is MvxViewModelInstanceRequest instanceRequest &&
                instanceRequest.ViewModelInstance is ResultHistoryViewModel model &&
                model.FromPatientSelection)
            {
                return new MvxContentPagePresentationAttribute
                {
                    WrapInNavigationPage = true
                };
            }
            return null;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Clearing the selection each time the page appears means no row is still selected
            // when the user comes back to the page.
            ResultView.SelectedItem = null;
            // The title bar shows the selected patient's first name when there is one, and
            // localized fallback text otherwise.
            if(ViewModel.SelectedPatient != null)
            {
                TitleBarLabel.Text = ViewModel.SelectedPatient.FirstName;
            }
            else
            {
                TitleBarLabel.Text = ViewModel.TextSource.GetText("TitleLabelText");
            }
            
        }
        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();
            Title = ViewModel.TextSource.GetText("Title");

            var set = this.CreateBindingSet<ResultHistoryPage, ResultHistoryViewModel>();
            set.Bind(this).For(v => v.NoConnectionInteraction).To(vm => vm.NoConnectionInteraction);
            set.Apply();
        }

        public IMvxInteraction<Action> NoConnectionInteraction
        {
            get => _noConnectionInteraction;
            // The new interaction and AbortInteractionRequest are handed to the base page's
            // SetInteraction.
            set => SetInteraction(ref _noConnectionInteraction, value, AbortInteractionRequest);
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning false leaves the press to default handling, while true marks it handled
            // after BackCommand starts.
            if (ViewModel.IsPatient) return false;

            ViewModel.BackCommand.ExecuteAsync();

            return true;
        }

        private void AbortInteractionRequest(object sender, MvxValueEventArgs<Action> e)
        {
            NoConnectionPopup.IsVisible = true;
            Overlay.IsVisible = true;
            // The confirm command is replaced on each request, and it hides both the popup and the
            // overlay.
            NoConnectionPopupConfirm.Command = new Command(() =>
            {
                NoConnectionPopup.IsVisible = false;
                Overlay.IsVisible = false;
            });
        }
        private void RefreshView_Refreshing(object sender, EventArgs e)
        {
            refreshView.IsRefreshing = true;
            try
            {
                ViewModel.RefreshCommand.ExecuteAsync();
            }
            catch (Exception exception)
            {
                exception.ToString();
            }
            finally
            {
                refreshView.IsRefreshing = false;
            }
        }
    }
}
