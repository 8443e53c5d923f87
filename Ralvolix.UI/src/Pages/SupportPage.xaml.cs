/*
 * Shows a support page that asks the user to confirm an email action when its view model requests
 * it. After the view model is set, a binding fills the EmailInteraction property, whose setter
 * subscribes to the interaction's Requested event. Each request shows an overlay and a popup
 * filled with the request's texts. The popup's buttons hide both again and pass true or false back
 * through the request's callback.
 */
using Ralvolix.Core;
using Ralvolix.Core.ViewModels.Base;
using Ralvolix.Core.ViewModels.Support;
using Ralvolix.UI.Controls;
using MvvmCross.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.ViewModels;
using MvvmCross.Forms.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralvolix.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SupportPage : MvxContentPage<SupportViewModel>
    {
        private IMvxInteraction<BaseConfirmAction> _emailInteraction;

        public SupportPage()
        {
            InitializeComponent();
        }

        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();

            var set = this.CreateBindingSet<SupportPage, SupportViewModel>();
            // The binding targets the page's own property, so the setter runs whenever the view
            // model's interaction changes.
            set.Bind(this).For(v => v.EmailInteraction).To(vm => vm.EmailInteraction);
            set.Apply();
        }

        public IMvxInteraction<BaseConfirmAction> EmailInteraction
        {
            get => _emailInteraction;
            set
            {
                // Unsubscribing from the previous interaction stops it from raising popups here
                // and stops handlers from piling up when the interaction is replaced.
                if (_emailInteraction != null)
                {
                    _emailInteraction.Requested -= OnConfirmationRequested;
                }

                _emailInteraction = value;
                _emailInteraction.Requested += OnConfirmationRequested;
            }
        }

        private void OnConfirmationRequested(object sender, MvxValueEventArgs<BaseConfirmAction> e)
        {
            var callback = e.Value;
            // If either named control is missing, the request is ignored and its callback is never
            // called.
            if (OverlayBoxView != null && PopupControl != null)
            {
                OverlayBoxView.IsVisible = true;
                PopupControl.IsVisible = true;
                PopupControl.PopupTitleLabelText = callback.Title;
                PopupControl.PopupMessageLabelText = callback.Message;
                PopupControl.PopupConfirmButtonText = callback.Confirm;
                PopupControl.PopupCancelButtonText = callback.Cancel;

                // The commands are replaced on every request, so each button answers only the
                // latest request's callback.
                PopupControl.ConfirmButtonCommand = new Command(() =>
                {
                    // The popup is hidden only when the overlay exists, but the callback still
                    // receives true either way.
                    if (OverlayBoxView != null)
                    {
                        OverlayBoxView.IsVisible = false;
                        PopupControl.IsVisible = false;
                    }
                    callback.ConfirmCallback(true);
                });

                PopupControl.CancelButtonCommand = new Command(() =>
                {
                    if (OverlayBoxView != null)
                    {
                        OverlayBoxView.IsVisible = false;
                        PopupControl.IsVisible = false;
                    }
                    callback.ConfirmCallback(false);
                });
            }
        }
    }
}
