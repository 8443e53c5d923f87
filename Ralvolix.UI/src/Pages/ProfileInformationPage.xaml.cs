/*
 * Shows the profile information page and turns the view model's back-confirmation requests into an
 * in-page popup. Once the view model is set, typing in the phone or email entry triggers
 * validation. A binding set also feeds the view model's BackInteraction into the page's property,
 * whose setter moves the Requested handler onto the new interaction. The handler fills the popup
 * from the request and reports the user's choice back through the request's callback.
 */
using MvvmCross.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Forms.Views;
using MvvmCross.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Ralvolix.Core.ViewModels.Base;
using Ralvolix.Core.ViewModels.ProfileInformation;

namespace Ralvolix.UI.Pages
{
    public partial class ProfileInformationPage : MvxContentPage<ProfileInformationViewModel>
    {
        /// <summary>
        /// Backing field for BackInteraction; it holds the interaction whose Requested event is
        /// currently subscribed, so that subscription can be removed when the value is replaced.
        /// </summary>
        IMvxInteraction<BaseConfirmAction> _backInteraction;

        public ProfileInformationPage()
        {
            InitializeComponent();
        }

        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();
            // ViewModel is available from this point on, so the TextChanged handlers are attached
            // here and not in the constructor; each text change revalidates the matching field.
            this.PhoneNumberEntry.TextChanged += (sender, args) => ViewModel.PhoneNumber.Validate();
            this.EmailEntry.TextChanged += (sender, args) => ViewModel.Email.Validate();
            var set = this.CreateBindingSet<ProfileInformationPage, ProfileInformationViewModel>();
            set.Bind(this).For(v => v.BackInteraction).To(vm => vm.BackInteraction);
            set.Apply();
        }

        public IMvxInteraction<BaseConfirmAction> BackInteraction
        {
            get => _backInteraction;
            set
            {
                // Unsubscribing first keeps a replaced interaction from still opening the popup; a
                // null on either side is skipped.
                if (_backInteraction != null)
                    _backInteraction.Requested -= OnConfirmationRequested;
                _backInteraction = value;
                if (_backInteraction != null)
                    _backInteraction.Requested += OnConfirmationRequested;
            }
        }

        private void OnConfirmationRequested(object sender, MvxValueEventArgs<BaseConfirmAction> e)
        {
            var callback = e.Value;

            // If either control is missing, the request is dropped and its callback is never
            // invoked.
            if(OverlayBoxView != null && PopupControl != null)
            {
                OverlayBoxView.IsVisible = true;
                PopupControl.IsVisible = true;

                PopupControl.PopupTitleLabelText = callback.Title;
                PopupControl.PopupMessageLabelText = callback.Message;
                PopupControl.PopupConfirmButtonText = callback.Confirm;
                PopupControl.PopupCancelButtonText = callback.Cancel;

                PopupControl.ConfirmButtonCommand = new Command(() =>
                {
                    if (OverlayBoxView != null)
                    {
                        OverlayBoxView.IsVisible = false;
                        PopupControl.IsVisible = false;
                    }

                    // The overlay and popup are hidden before true is passed back; the cancel
                    // command below does the same with false.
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
