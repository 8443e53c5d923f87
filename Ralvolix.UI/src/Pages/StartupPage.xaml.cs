/*
 * Shows the startup view model's two update prompts as a popup drawn over an overlay on this page.
 * When the view model is set, MvvmCross bindings copy the view model's two interaction objects
 * into this page's properties. Each property setter moves the page's handler from the old
 * interaction to the new one. When an interaction is raised, its handler fills the popup from the
 * request and wires the confirm and cancel buttons to the request's callback, passing true or
 * false.
 */
using Ralvolix.Core.ViewModels.Base;
using MvvmCross.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Forms.Views;
using MvvmCross.ViewModels;
using Ralvolix.Core.ViewModels.Startup;
using Xamarin.Forms;

namespace Ralvolix.UI.Pages
{
    public partial class StartupPage : MvxContentPage<StartupViewModel>
    {
        private IMvxInteraction<BaseConfirmAction> _mandatoryUpdateInteraction;
        private IMvxInteraction<BaseConfirmAction> _optionalUpdateInteraction;

        public StartupPage()
        {
            InitializeComponent();
        }
        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();

            var set = this.CreateBindingSet<StartupPage, StartupViewModel>();
            // Binding into the page's own property is what makes the setter run, and the setter is
            // where the request handler gets attached; without these bindings no prompt would ever
            // appear.
            set.Bind(this).For(v => v.MandatoryUpdateInteraction).To(vm => vm.MandatoryUpdateInteraction);
            set.Bind(this).For(v => v.OptionalUpdateInteraction).To(vm => vm.OptionalUpdateInteraction);

            // The bindings in the set take effect only once Apply is called.
            set.Apply();
        }

        public IMvxInteraction<BaseConfirmAction> MandatoryUpdateInteraction
        {
            get
            {
                return _mandatoryUpdateInteraction;
            }
            set
            {
                // The handler is detached from the previous interaction first, so a replaced
                // interaction no longer opens this page's popup. The check also skips the detach
                // on the first assignment, when the field is still null.
                if (_mandatoryUpdateInteraction != null)
                {
                    _mandatoryUpdateInteraction.Requested -= MandatoryUpdateInteractionRequest;
                }

                _mandatoryUpdateInteraction = value;
                _mandatoryUpdateInteraction.Requested += MandatoryUpdateInteractionRequest;
            }
        }

        public IMvxInteraction<BaseConfirmAction> OptionalUpdateInteraction
        {
            get
            {
                return _optionalUpdateInteraction;
            }
            set
            {
                if (_optionalUpdateInteraction != null)
                {
                    _optionalUpdateInteraction.Requested -= OptionalUpdateInteractionRequest;
                }

                _optionalUpdateInteraction = value;
                _optionalUpdateInteraction.Requested += OptionalUpdateInteractionRequest;
            }
        }

        private void MandatoryUpdateInteractionRequest(object sender, MvxValueEventArgs<BaseConfirmAction> e)
        {
            var callback = e.Value;

            // If either named element is absent, the request is dropped without showing anything,
            // and the callback is never invoked.
            if (OverlayBoxView != null && PopupControl != null)
            {
                PopupControl.IsVisible = true;
                OverlayBoxView.IsVisible = true;

                PopupControl.PopupTitleLabelText = callback.Title;
                PopupControl.PopupMessageLabelText = callback.Message;
                PopupControl.PopupConfirmButtonText = callback.Confirm;
                PopupControl.PopupCancelButtonText = callback.Cancel;

                // Confirm reports true but leaves the popup and overlay visible; only the cancel
                // path hides them.
                PopupControl.ConfirmButtonCommand = new Command(() =>
                {
                    callback.ConfirmCallback.Invoke(true);
                });

                PopupControl.CancelButtonCommand = new Command(() =>
                {
                    // Both elements are hidden only while the overlay still exists, and false is
                    // reported to the callback in either case.
                    if (OverlayBoxView != null)
                    {
                        OverlayBoxView.IsVisible = false;
                        PopupControl.IsVisible = false;
                    }
                    callback.ConfirmCallback.Invoke(false);
                });
            }
        }

        /// <summary>
        /// Mirrors the mandatory handler line for line; a change to the popup wiring in one needs
        /// the same change in the other.
        /// </summary>
        private void OptionalUpdateInteractionRequest(object sender, MvxValueEventArgs<BaseConfirmAction> e)
        {
            var callback = e.Value;

            if (OverlayBoxView != null && PopupControl != null)
            {
                PopupControl.IsVisible = true;
                OverlayBoxView.IsVisible = true;

                PopupControl.PopupTitleLabelText = callback.Title;
                PopupControl.PopupMessageLabelText = callback.Message;
                PopupControl.PopupConfirmButtonText = callback.Confirm;
                PopupControl.PopupCancelButtonText = callback.Cancel;

                PopupControl.ConfirmButtonCommand = new Command(() =>
                {
                    callback.ConfirmCallback.Invoke(true);
                });

                PopupControl.CancelButtonCommand = new Command(() =>
                {
                    if (OverlayBoxView != null)
                    {
                        OverlayBoxView.IsVisible = false;
                        PopupControl.IsVisible = false;
                    }
                    callback.ConfirmCallback.Invoke(false);
                });
            }
        }
    }
}
