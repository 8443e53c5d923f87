/*
 * Shows confirmation popups for the timer's abort and skip requests and sends the user's yes or no
 * back to the view model. In OnViewModelSet the view model's two interaction objects are bound
 * onto this page's properties. Each property setter passes its field, the new value and a request
 * handler to SetInteraction. A handler shows its popup and gives the popup's buttons commands that
 * hide it and call the request's callback.
 */
using System;
using Ralvolix.Core.ViewModels.Timer;
using MvvmCross.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralvolix.UI.Pages
{
    [MvxContentPagePresentation]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TimerPage : BaseContentPage<TimerViewModel>
    {
        private IMvxInteraction<Action<bool>> _abortInteraction;
        private IMvxInteraction<Action<bool>> _skipInteraction;

        public TimerPage()
        {
            InitializeComponent();
        }

        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();
            // The bindings take effect only at Apply, after the base setup has run.
            var set = this.CreateBindingSet<TimerPage, TimerViewModel>();
            set.Bind(this).For(v => v.AbortInteraction).To(vm => vm.AbortInteraction);
            set.Bind(this).For(v => v.SkipInteraction).To(vm => vm.SkipInteraction);
            set.Apply();
        }

        public IMvxInteraction<Action<bool>> AbortInteraction
        {
            get => _abortInteraction;
            set => SetInteraction(ref _abortInteraction, value, AbortInteractionRequest);
        }

        public IMvxInteraction<Action<bool>> SkipInteraction
        {
            get => _skipInteraction;
            set => SetInteraction(ref _skipInteraction, value, SkipInteractionRequest);
        }

        /// <summary>The abort popup sits in the overlay; each answer hides both, then reports to the view model.</summary>
        private void AbortInteractionRequest(object sender, MvxValueEventArgs<Action<bool>> e)
        {
            Overlay.IsVisible = true;
            AbortPopup.IsVisible = true;
            // The commands are replaced on each request, so the buttons answer only the latest
            // callback. An earlier request that is still open gets no answer.
            AbortPopupCancel.Command = new Command(() =>
            {
                AbortPopup.IsVisible = false;
                Overlay.IsVisible = false;
                e.Value(false);
            });
            AbortPopupConfirm.Command = new Command(() =>
            {
                AbortPopup.IsVisible = false;
                Overlay.IsVisible = false;
                e.Value(true);
            });
        }

        /// <summary>
        /// Unlike the abort request, this one leaves the overlay as it is.
        /// </summary>
        private void SkipInteractionRequest(object sender, MvxValueEventArgs<Action<bool>> e)
        {
            SkipPopup.IsVisible = true;
            SkipPopupCancel.Command = new Command(() =>
            {
                SkipPopup.IsVisible = false;
                // Cancel reports false and confirm reports true.
                e.Value(false);
            });
            SkipPopupConfirm.Command = new Command(() =>
            {
                SkipPopup.IsVisible = false;
                e.Value(true);
            });
        }
    }
}
