/*
 * Shows an abort confirmation popup when the view model raises its abort interaction, and routes
 * the back button to the view model's abort command. Once the view model is set, a binding ties
 * the page's AbortInteraction to the view model's, and each request shows the popup and overlay,
 * then answers the request's callback with the user's choice.
 */
using Ralvolix.Core.ViewModels.Instructions;
using MvvmCross.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralvolix.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InstructionPage : BaseContentPage<InstructionViewModel>
    {
        private IMvxInteraction<Action<bool>> _abortInteraction;

        public InstructionPage()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the back press, so the view model decides what abort does.
            ViewModel.AbortCommand.Execute();

            return true;
        }

        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();
 
            var set = this.CreateBindingSet<InstructionPage, InstructionViewModel>();

            set.Bind(this)
                .For(v => v.AbortInteraction)
                .To(vm => vm.AbortInteraction);

            set.Apply();
        }

        public IMvxInteraction<Action<bool>> AbortInteraction
        {
            get => _abortInteraction;
            // The binding calls this setter, which passes the new interaction and its handler to
            // SetInteraction.
            set => SetInteraction(ref _abortInteraction, value, AbortInteractionRequest);
        }

        private void AbortInteractionRequest(object sender, MvxValueEventArgs<Action<bool>> e)
        {
            AbortPopup.IsVisible = true;
            Overlay.IsVisible = true;

            // Both commands are replaced on each request, so the buttons answer that request's
            // callback: false on cancel, true on confirm.
            AbortPopupCancel.Command = new Command(() =>
            {
                AbortPopup.IsVisible = false;
                Overlay.IsVisible = false;

                e.Value.Invoke(false);
            });

            AbortPopupConfirm.Command = new Command(() =>
            {
                AbortPopup.IsVisible = false;
                Overlay.IsVisible = false;

                e.Value.Invoke(true);
            });
        }
    }
}
