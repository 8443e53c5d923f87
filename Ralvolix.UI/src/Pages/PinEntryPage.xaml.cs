/*
 * Shows a no-history PIN entry page and turns two confirmation requests from its view model into
 * an in-page popup. OnViewModelSet binds the view model's interactions to this page's two
 * interaction properties, whose setters move the request handler from the old interaction to the
 * new one. Each handler fills the shared PopupControl and OverlayBoxView with the action's texts.
 * The popup buttons hide and clear them and report the user's choice through ConfirmCallback. The
 * hardware back button runs the view model's logout command instead of navigating back.
 */
using Ralvolix.Core.ViewModels.PinEntry;
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Forms.Views;
using Xamarin.Forms;
using Microsoft.Extensions.Logging;
using MvvmCross.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.ViewModels;
using Ralvolix.Core.ViewModels.Base;

namespace Ralvolix.UI.Pages
{
  [MvxContentPagePresentation(NoHistory = true)]
  public partial class PinEntryPage : MvxContentPage<PinEntryViewModel>
  {
    /// <summary>
    /// Each field holds the interaction the page is currently subscribed to, so its handler can be
    /// removed when a new one is bound.
    /// </summary>
    private IMvxInteraction<BaseConfirmAction> _easyPinInteraction;
    private IMvxInteraction<BaseConfirmAction> _logoutInteraction;

    public IMvxInteraction<BaseConfirmAction> EasyPinInteraction
    {
      get => _easyPinInteraction; set
      {
        // Unsubscribing from the previous interaction first keeps a single subscription after a
        // rebind, so one request never opens the popup twice.
        if(_easyPinInteraction != null)
        {
          _easyPinInteraction.Requested -= EasyPinInteractionRequested;
        }

        _easyPinInteraction = value;
        _easyPinInteraction.Requested += EasyPinInteractionRequested;
      }
    }

    public IMvxInteraction<BaseConfirmAction> LogoutInteraction
    {
      get => _logoutInteraction;
      set
      {
        if (_logoutInteraction != null)
        {
          _logoutInteraction.Requested -= LogoutInteractionRequest;
        }

        _logoutInteraction = value;
        _logoutInteraction.Requested += LogoutInteractionRequest;
      }
    }

    protected override void OnViewModelSet()
    {
      base.OnViewModelSet();

      // The bindings target the page properties, so applying them calls the setters above, which
      // is what subscribes the handlers.
      var set = this.CreateBindingSet<PinEntryPage, PinEntryViewModel>();
      set.Bind(this).For(v => v.EasyPinInteraction).To(vm => vm.EasyPinInteraction);
      set.Bind(this).For(v => v.LogoutInteraction).To(vm => vm.LogoutInteraction);
      set.Apply();
    }
    
    public PinEntryPage()
    {
      InitializeComponent();
    }

    protected override bool OnBackButtonPressed()
    {
      ViewModel.LogoutCommand.Execute(null);
      // Returning true marks the back press as handled, so the page stays put and leaving goes
      // through the view model's logout command.
      return true;
    }

    private void EasyPinInteractionRequested(object sender, MvxValueEventArgs<BaseConfirmAction> e)
    {
      var confirmAction = e.Value;
      if(OverlayBoxView != null && PopupControl != null)
      {
        OverlayBoxView.IsVisible = true;
        PopupControl.IsVisible = true;
        PopupControl.PopupTitleLabelText = confirmAction.Title;
        PopupControl.PopupMessageLabelText = confirmAction.Message;
        PopupControl.PopupConfirmButtonText = confirmAction.Confirm;
        // No cancel text or command is set for this popup, so its only outcome reported to the
        // view model is true.
        PopupControl.ConfirmButtonCommand = new Command(() =>
        {
          // Here the callback runs before the popup is hidden, while the logout popup hides first
          // and then calls back.
          confirmAction.ConfirmCallback.Invoke(true);
          if (OverlayBoxView != null)
          {
            OverlayBoxView.IsVisible = false;
            PopupControl.IsVisible = false;
            PopupControl.PopupTitleLabelText = string.Empty;
            PopupControl.PopupMessageLabelText = string.Empty;
            PopupControl.PopupConfirmButtonText = string.Empty;
          }
        });
      }
    }

    private void LogoutInteractionRequest(object sender, MvxValueEventArgs<BaseConfirmAction> e)
    {
      var confirmAction = e.Value;
      if (OverlayBoxView != null && PopupControl != null)
      {
        OverlayBoxView.IsVisible = true;
        PopupControl.IsVisible = true;
        PopupControl.PopupTitleLabelText = confirmAction.Title;
        PopupControl.PopupMessageLabelText = confirmAction.Message;
        PopupControl.PopupConfirmButtonText = confirmAction.Confirm;
        PopupControl.PopupCancelButtonText = confirmAction.Cancel;
        // Confirm hides the overlay and popup, clears all four texts so the next request starts
        // blank, then reports true.
        PopupControl.ConfirmButtonCommand = new Command(() =>
        {
          if (OverlayBoxView != null)
          {
            OverlayBoxView.IsVisible = false;
            PopupControl.IsVisible = false;
            PopupControl.PopupTitleLabelText = string.Empty;
            PopupControl.PopupMessageLabelText = string.Empty;
            PopupControl.PopupConfirmButtonText = string.Empty;
            PopupControl.PopupCancelButtonText = string.Empty;
          }
          confirmAction.ConfirmCallback.Invoke(true);
        });
        // Cancel clears the popup the same way but reports false, letting the view model drop the
        // logout.
        PopupControl.CancelButtonCommand = new Command(() =>
        {
          if (OverlayBoxView != null)
          {
            OverlayBoxView.IsVisible = false;
            PopupControl.IsVisible = false;
            PopupControl.PopupTitleLabelText = string.Empty;
            PopupControl.PopupMessageLabelText = string.Empty;
            PopupControl.PopupConfirmButtonText = string.Empty;
            PopupControl.PopupCancelButtonText = string.Empty;
          }
          confirmAction.ConfirmCallback.Invoke(false);
        });
      }
    }
  }
}
