using System;
using Ralvolix.Core;
using Ralvolix.Core.ViewModels.Base;
using Ralvolix.Core.ViewModels.Policy;
using MvvmCross.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralvolix.UI.Pages;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class PrivacyPolicyPage : BaseContentPage<PrivacyPolicyViewModel>
{
	private IMvxInteraction<BasePopupAction> _errorInteraction;

	public PrivacyPolicyPage ()
	{
		InitializeComponent ();
	}

	protected override void OnViewModelSet()
	{
	    base.OnViewModelSet();

	    var set = this.CreateBindingSet<PrivacyPolicyPage, PrivacyPolicyViewModel>();
	    set.Bind(this)
	        .For(v => v.ErrorInteracton)
	        .To(vm => vm.ErrorInteraction);

	    set.Apply();
	}

	public IMvxInteraction<BasePopupAction> ErrorInteracton
	{
	    get => _errorInteraction;
	    set => SetInteraction(ref _errorInteraction, value, ErrorEvent);
	}

	public void BackButton_Clicked(object sender, EventArgs e)
	{
	    if (PolicyWebview.CanGoBack || ViewModel.WebViewHasNavStack)
	    {
	        PolicyWebview.GoBack();
	    }
	    else
	    {
	        ViewModel.BackCommand.Execute(null);
	    }
	}

	protected override bool OnBackButtonPressed()
	{
	    if (PolicyWebview.CanGoBack || ViewModel.WebViewHasNavStack)
	    {
	        PolicyWebview.GoBack();
	        return true;
	    }

	    if (ViewModel.ShowBackButton)
	    {
	        ViewModel.BackCommand.Execute(null);
	        return true;
	    }

	    ViewModel.DeclineCommand.Execute(null);
	    return true;
	}

	private void ErrorEvent(object sender, MvxValueEventArgs<BasePopupAction> e)
	{
	    var action = e.Value;
			
	    ErrorPopup.IsVisible = true;
	    Overlay.IsVisible = true;
    
	    ErrorPopupTitle.Text = action.Title;
	    ErrorPopupMessage.Text = action.Message;
	    ErrorPopupButton.Text = action.Confirm;
    
	    ErrorPopupButton.Command = new Command(() =>
	    {
	        ErrorPopup.IsVisible = false;
	        Overlay.IsVisible = false;
	    });
	}
}
