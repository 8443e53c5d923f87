/*
 * Shows the profile tab and turns the view model's log-out confirmation requests into an in-page
 * popup. Once the view model is set, a binding pushes its interaction into LogOutInteraction,
 * whose setter moves the Requested handler onto the new interaction. When both the overlay and
 * popup exist, each request fills the popup from its BaseConfirmAction and wires the buttons to
 * hide it and report true or false.
 */
using System.Runtime.CompilerServices;
using Ralvolix.Core.ViewModels.Base;
using Ralvolix.Core.ViewModels.Profile;
using Ralvolix.UI.Controls;
using MvvmCross.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Forms.Views;
using MvvmCross.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralvolix.UI.Pages
{
    [MvxTabbedPagePresentation(TabbedPosition.Tab, WrapInNavigationPage = true, Title = "Profile", Icon = "profile_icon")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfilePage : MvxContentPage<ProfileViewModel>
    {
        IMvxInteraction<BaseConfirmAction> _logOutInteraction;
        public IMvxInteraction<BaseConfirmAction> LogOutInteraction
        {
            get => _logOutInteraction;
            set
            {
                // Detaching from the previous interaction first keeps a replaced interaction's
                // requests from still opening the popup.
                if (_logOutInteraction != null)
                    _logOutInteraction.Requested -= LogoutInteractionRequest;
                _logOutInteraction = value;
                _logOutInteraction.Requested += LogoutInteractionRequest;
            }
        }

        public ProfilePage()
        {
            InitializeComponent();
        }

        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();

            // The lookup key is the literal text "Title", produced by nameof.
            Title = ViewModel.TextSource.GetText(nameof(Title));

            var set = this.CreateBindingSet<ProfilePage, ProfileViewModel>();
            // The view model's interaction flows into this page's property, so its setter does the
            // event subscription.
            set.Bind(this).For(v => v.LogOutInteraction).To(vm => vm.LogOutInteraction);
            set.Apply();
        }

        void LogoutInteractionRequest(object sender, MvxValueEventArgs<BaseConfirmAction> e)
        {
            var callback = e.Value;
            if (OverlayBoxView is not null && PopupControl is not null)
            {
                OverlayBoxView.IsVisible = true;
                PopupControl.IsVisible = true;

                PopupControl.PopupTitleLabelText = callback.Title;
                PopupControl.PopupMessageLabelText = callback.Message;
                PopupControl.PopupConfirmButtonText = callback.Confirm;
                PopupControl.PopupCancelButtonText = callback.Cancel;

                // New commands are built per request and capture this request's callback, so the
                // answer goes to the request that opened the popup.
                PopupControl.ConfirmButtonCommand = new Command(
                  () =>
                  {
                      if (OverlayBoxView is not null)
                      {
                          OverlayBoxView.IsVisible = false;
                          PopupControl.IsVisible = false;
                      }
                      // Confirm answers true; the callback runs even if the overlay was gone.
                      callback.ConfirmCallback(true);
                  }
                );

                PopupControl.CancelButtonCommand = new Command(
                   () =>
                   {
                       if (OverlayBoxView is not null)
                       {
                           OverlayBoxView.IsVisible = false;
                           PopupControl.IsVisible = false;
                       }
                       // Cancel answers false through the same callback.
                       callback.ConfirmCallback(false);
                   }
               );
            }
        }
    }
}
