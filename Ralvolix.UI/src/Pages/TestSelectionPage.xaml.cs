/*
 * Shows an abort confirmation popup over an overlay when the view model raises its abort
 * interaction, then passes the user's choice back through the callback that came with the request.
 * Once the view model is set, a binding routes its interaction into AbortInteraction, whose setter
 * attaches the request handler.
 */
using System;
using MvvmCross.Base;
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Ralvolix.Core.ViewModels.TestSelection;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Commands;
using Ralvolix.UI.Controls;

namespace Ralvolix.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [MvxContentPagePresentation]
    public partial class TestSelectionPage : BaseContentPage<TestSelectionViewModel>
    {
        private IMvxInteraction<Action<bool>> _abortInteraction;

        public TestSelectionPage()
        {
            InitializeComponent();
        }

        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();
            var set = this.CreateBindingSet<TestSelectionPage, TestSelectionViewModel>();

            set.Bind(this).For(v => v.AbortInteraction).To(vm => vm.AbortInteraction);

            set.Apply();
        }

        public IMvxInteraction<Action<bool>> AbortInteraction
        {
            get => _abortInteraction;
            // The handler is attached to whichever interaction is assigned here, so the popup can
            // only appear after the binding has set this property.
            set => this.SetInteraction(ref _abortInteraction, value, AbortInteractionRequest);
        }

        private void AbortInteractionRequest(object sender, MvxValueEventArgs<Action<bool>> e)
        {
            AbortPopup.IsVisible = true;
            Overlay.IsVisible = true;

            // The button commands are replaced on each request, so each button answers only the
            // most recent request's callback.
            AbortPopupCancel.Command = new Command(() =>
            {
                AbortPopup.IsVisible = false;
                Overlay.IsVisible = false;
                // Passing false reports that the abort was cancelled.
                e.Value(false);
            });

            AbortPopupConfirm.Command = new Command(() =>
            {
                AbortPopup.IsVisible = false;
                Overlay.IsVisible = false;
                // Passing true reports that the abort was confirmed.
                e.Value(true);
            });
        }
    }
}
