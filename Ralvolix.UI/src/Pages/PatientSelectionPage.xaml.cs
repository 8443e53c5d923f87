/*
 * Shows the patient selection screen, normally as a tab wrapped in a navigation page, but as a
 * plain content page when its view model's parameter says it was not opened from the tab bar. Once
 * the view model is set, two interaction properties are bound to it. Each request on them shows a
 * confirm/cancel popup over a shared overlay and hands the user's choice back through the callback
 * the request carries.
 */
using System;
using System.Runtime.CompilerServices;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Presenters;
using MvvmCross.Presenters.Attributes;
using MvvmCross.ViewModels;
using Ralvolix.Core.ViewModels.PatientSelection;
using Xamarin.Forms.Xaml;

namespace Ralvolix.UI.Pages
{
    [MvxTabbedPagePresentation(WrapInNavigationPage = true, Title = "Results", Icon = "result_history_icon", Position = TabbedPosition.Tab)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PatientSelectionPage : BaseContentPage<PatientSelectionViewModel>, IMvxOverridePresentationAttribute
    {
        private IMvxInteraction<Action<bool>> _abortInteraction;
        private IMvxInteraction<Action<bool>> _selectedInteraction;

        public PatientSelectionPage()
        {
            InitializeComponent();
        }

        public MvxBasePresentationAttribute PresentationAttribute(MvxViewModelRequest request)
        {
            if (request is MvxViewModelInstanceRequest instanceRequest)
            {
                // A null view model instance makes this comparison null rather than false, so only
                // an explicit FromTabBar of false switches to the content-page presentation.
                if (((PatientSelectionViewModel)instanceRequest.ViewModelInstance)?.Parameter.FromTabBar == false)
                {
                    return new MvxContentPagePresentationAttribute() { WrapInNavigationPage = true };
                }
            }
            // Returning null keeps the tabbed presentation declared on the class.
            return null;
        }

        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();
            // The bindings push the view model's interactions into the page's setters below and
            // take effect only after Apply.
            var set = this.CreateBindingSet<PatientSelectionPage, PatientSelectionViewModel>();
            set.Bind(this).For(v => v.AbortInteraction).To(vm => vm.AbortInteraction);
            set.Bind(this).For(v => v.SelectedInteraction).To(vm => vm.SelectedInteraction);
            set.Apply();
        }

        public IMvxInteraction<Action<bool>> AbortInteraction
        {
            get => _abortInteraction;
            set
            {
                // The handler passed here is what receives the view model's requests, so this
                // setter links the interaction to the abort popup.
                this.SetInteraction(ref _abortInteraction, value, AbortInteractionRequest);
            }
        }

        private void AbortInteractionRequest(object sender, MvxValueEventArgs<Action<bool>> e)
        {
            AbortPopup.IsVisible = true;
            Overlay.IsVisible = true;
            // The commands are rebuilt on each request so the buttons answer that request's
            // callback. Cancel reports false and confirm reports true, each after hiding the popup
            // and overlay.
            AbortPopupCancel.Command = new Xamarin.Forms.Command(() =>
            {
                AbortPopup.IsVisible = false;
                Overlay.IsVisible = false;
                e.Value(false);
            });
            AbortPopupConfirm.Command = new Xamarin.Forms.Command(() =>
            {
                AbortPopup.IsVisible = false;
                Overlay.IsVisible = false;
                e.Value(true);
            });
        }

        public IMvxInteraction<Action<bool>> SelectedInteraction
        {
            get => _selectedInteraction;
            set
            {
                this.SetInteraction(ref _selectedInteraction, value, SelectedInteractionRequest);
            }
        }

        /// <summary>
        /// Same pattern as the abort popup, sharing the same overlay.
        /// </summary>
        private void SelectedInteractionRequest(object sender, MvxValueEventArgs<Action<bool>> e)
        {
            SelectedPopup.IsVisible = true;
            Overlay.IsVisible = true;
            SelectedPopupCancel.Command = new Xamarin.Forms.Command(() =>
            {
                SelectedPopup.IsVisible = false;
                Overlay.IsVisible = false;
                e.Value(false);
            });
            SelectedPopupConfirm.Command = new Xamarin.Forms.Command(() =>
            {
                SelectedPopup.IsVisible = false;
                Overlay.IsVisible = false;
                e.Value(true);
            });
        }
    }
}
