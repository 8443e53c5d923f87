/*
 * Code-behind of the licence agreement page. After the view model is set, it binds the page's
 * ErrorInteraction to the view model's interaction. Each request that interaction raises fills the
 * XAML error popup and shows the popup together with its overlay; the popup's button hides both
 * again. Hardware back is routed to a view model command instead of popping the page.
 */
using System;
using MvvmCross.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.ViewModels;
using Ralvolix.Core.ViewModels.Base;
using Ralvolix.Core.ViewModels.Policy;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralvolix.UI.Pages
{
    /// <summary>
    /// The licence agreement. Hardware back goes back when the agreement is only read, and
    /// declines it while it is to be agreed to; errors of Accept show in the popup.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EulaPage : BaseContentPage<EulaViewModel>
    {
        private IMvxInteraction<BasePopupAction> _errorInteraction;

        public EulaPage()
        {
            InitializeComponent();
        }

        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();
            var set = this.CreateBindingSet<EulaPage, EulaViewModel>();
            // The binding set needs the view model, so it is created here rather than in the
            // constructor.
            set.Bind(this).For(v => v.ErrorInteraction).To(vm => vm.ErrorInteraction);
            set.Apply();
        }

        public IMvxInteraction<BasePopupAction> ErrorInteraction
        {
            get => _errorInteraction;
            set => SetInteraction(ref _errorInteraction, value, OnErrorRequested);
        }

        protected override bool OnBackButtonPressed()
        {
            (ViewModel.ShowBackButton ? ViewModel.BackCommand : ViewModel.DeclineCommand).Execute(null);
            // Returning true marks the press as handled, so Xamarin.Forms does not pop the page
            // itself and only the chosen command acts.
            return true;
        }

        private void OnErrorRequested(object sender, MvxValueEventArgs<BasePopupAction> e)
        {
            ErrorPopupTitle.Text = e.Value.Title;
            ErrorPopupMessage.Text = e.Value.Message;
            ErrorPopupButton.Text = e.Value.Confirm;
            // A new command is assigned on each request and replaces the one from the previous
            // error.
            ErrorPopupButton.Command = new Command(() =>
            {
                ErrorPopup.IsVisible = false;
                Overlay.IsVisible = false;
            });
            ErrorPopup.IsVisible = true;
            Overlay.IsVisible = true;
        }
    }
}
