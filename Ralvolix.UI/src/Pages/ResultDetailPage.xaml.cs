/*
 * Shows a result's details and, while the view model is not finished, controls navigation and a
 * confirmation popup. OnViewModelSet binds the view model's third-party interaction to this page,
 * hides the back button and adds a toolbar Back item running DoneCommand. Each request shows the
 * popup over an overlay; either button hides both and passes true or false to the view model's
 * callback.
 */
using Ralvolix.Core.Models;
using Ralvolix.Core.ViewModels.ResultDetail;
using MvvmCross.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralvolix.UI.Pages
{
    public partial class ResultDetailPage : BaseContentPage<ResultDetailViewModel>
    {
        private IMvxInteraction<Action<bool>> _thirdPartyInteraction;

        public ResultDetailPage()
        {
            InitializeComponent();
        }

        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();
            // A finished result skips all of this, so the default back button stays and no popup
            // is requested.
            if (ViewModel.IsFinished) return;
            var set = this.CreateBindingSet<ResultDetailPage, ResultDetailViewModel>();
            set.Bind(this)
               .For(v => v.ThirdPartyInteraction)
               .To(vm => vm.ThirdPartyInteraction);
            set.Apply();
            NavigationPage.SetHasBackButton(this, false);
            ToolbarItems.Add(new ToolbarItem
            {
                Text = "Back",
                Command = ViewModel.DoneCommand,
            });
        }

        public IMvxInteraction<Action<bool>> ThirdPartyInteraction
        {
            get => _thirdPartyInteraction;
            set => this.SetInteraction(ref _thirdPartyInteraction, value, ThirdPartyInteractionRequest);
        }


        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the hardware back press as handled, keeping the user here until
            // finished.
            if (ViewModel.IsFinished) return false;

            return true;
        }

        private void ThirdPartyInteractionRequest(object sender, MvxValueEventArgs<Action<bool>> e)
        {
            ThirdPartyPopup.IsVisible = true;
            Overlay.IsVisible = true;
            // Commands are replaced on each request, so the buttons answer only the latest
            // callback.
            ThirdPartyPopupCancel.Command = new Command(() =>
            {
                ThirdPartyPopup.IsVisible = false;
                Overlay.IsVisible = false;
                e.Value.Invoke(false);
            });
            ThirdPartyPopupConfirm.Command = new Command(() =>
            {
                ThirdPartyPopup.IsVisible = false;
                Overlay.IsVisible = false;
                e.Value.Invoke(true);
            });
        }
    }
}
