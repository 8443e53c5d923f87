/*
 * Shows popups that the view model requests through three interaction properties, each bound from
 * NotificationsViewModel, and each setter hands its field and handler to SetInteraction. The error
 * handler fills ErrorPopup. The calendar-confirm and calendar-success handlers share one popup:
 * PopupControl with its title label, cancel button and list. All three share OverlayBoxView, which
 * is shown with a popup and hidden when that popup closes. Every request replaces the popup's
 * cancel command, so only the latest request's close logic runs.
 */
using Ralvolix.Core.Models;
using Ralvolix.Core.ViewModels.Notifications;
using Ralvolix.UI.Controls;
using MvvmCross.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.ViewModels;
using System;
using Xamarin.Forms.Xaml;

namespace Ralvolix.UI.Pages
{
    [MvxContentPagePresentation()]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationsPage : BaseContentPage<NotificationsViewModel>
    {
        private IMvxInteraction<CalendarConfirmAction> _saveToCalendarInteraction;        
        private IMvxInteraction<CalendarSuccessPopupAction> _saveToCalendarSuccessInteraction;
        private IMvxInteraction<ErrorPopupAction> _errorInteraction;
        public NotificationsPage()
        {
            InitializeComponent();
        }

        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();

            // The binding set carries the view model's interaction objects into the page
            // properties below; none of the three bindings takes effect until Apply is called.
            var set = this.CreateBindingSet<NotificationsPage, NotificationsViewModel>();

            set.Bind(this)
                .For(v => v.SaveToCalendarInteraction)
                .To(vm => vm.SaveToCalendarInteraction);

            set.Bind(this)
                .For(v => v.SaveToCalendarSuccessInteraction)
                .To(vm => vm.SaveToCalendarSuccessInteraction);

            set.Bind(this)
                .For(v => v.ErrorInteraction)
                .To(vm => vm.ErrorInteraction);

            set.Apply();
        }

        public IMvxInteraction<ErrorPopupAction> ErrorInteraction
        {
            get => _errorInteraction;
            set => SetInteraction(ref _errorInteraction, value, ErrorInteractionHandler);
        }

        private void ErrorInteractionHandler(object sender, MvxValueEventArgs<ErrorPopupAction> e)
        {
            var args = e.Value;

            // Message fills the body, and Confirm labels the popup's only dismiss button, which is
            // wired to CancelCommand below.
            ErrorPopup.Title = args.Title;
            ErrorPopup.Body = args.Message;
            ErrorPopup.CancelButtonText = args.Confirm;
            OverlayBoxView.IsVisible = true;
            ErrorPopup.IsVisible = true;
            // The overlay and popup are hidden before Callback runs; a null Callback just closes
            // the popup.
            ErrorPopup.CancelCommand = new Xamarin.Forms.Command(() =>
            {
                OverlayBoxView.IsVisible = false;
                ErrorPopup.IsVisible = false;
                args.Callback?.Invoke();
            });
        }

        public IMvxInteraction<CalendarConfirmAction> SaveToCalendarInteraction
        {
            get => _saveToCalendarInteraction;
            set => SetInteraction(ref _saveToCalendarInteraction, value, SaveCalendarInteractionRequest);
        }

        private void SaveCalendarInteractionRequest(object sender, MvxValueEventArgs<CalendarConfirmAction> e)
        {
            var interaction = e.Value;

            // A request that arrives before either control exists is dropped, and nothing is
            // shown.
            if (OverlayBoxView == null || PopupControl == null)
                return;

            OverlayBoxView.IsVisible = true;
            PopupControl.IsVisible = true;
            PopupListView.IsVisible = true;
            PopupTitleLabel.Text = interaction.Title;
            PopupCancelButton.Text = interaction.Cancel;
            // The handler is first declared as null so the lambda can refer to itself and detach
            // after one tap. Without that, each request would leave another handler attached, and
            // one tap would also fire the earlier requests' callbacks.
            EventHandler<Xamarin.Forms.ItemTappedEventArgs> itemTappedHandler = null;
            itemTappedHandler = (obj, args) =>
            {
                PopupListView.SelectedItem = null;
                PopupListView.IsVisible = false;
                OverlayBoxView.IsVisible = false;
                PopupControl.IsVisible = false;
                PopupListView.ItemTapped -= itemTappedHandler;
                // Each tapped item must be a TestTypeModel, or this cast throws
                // InvalidCastException after the popup is already hidden.
                interaction.ConfirmCallback((TestTypeModel)args.Item);
            };
            PopupListView.ItemTapped += itemTappedHandler;
            // Cancel also detaches the tap handler, so a later tap can't call this request's
            // ConfirmCallback.
            PopupCancelButton.Command = new Xamarin.Forms.Command(() =>
            {
                OverlayBoxView.IsVisible = false;
                PopupListView.IsVisible = false;
                PopupControl.IsVisible = false;
                PopupListView.ItemTapped -= itemTappedHandler;
            });
        }

        public IMvxInteraction<CalendarSuccessPopupAction> SaveToCalendarSuccessInteraction
        {
            get => _saveToCalendarSuccessInteraction;
            set => SetInteraction(ref _saveToCalendarSuccessInteraction, value, SaveCalendarSuccessInteractionRequest);
        }

        private void SaveCalendarSuccessInteractionRequest(object sender, MvxValueEventArgs<CalendarSuccessPopupAction> e)
        {
            var interaction = e.Value;

            if (OverlayBoxView == null || PopupControl == null)
                return;

            // Reuses the confirm popup's title label and cancel button; PopupListView is neither
            // shown nor hidden here.
            OverlayBoxView.IsVisible = true;
            PopupControl.IsVisible = true;
            PopupTitleLabel.Text = interaction.Title;
            PopupCancelButton.Text = interaction.Cancel;
            PopupCancelButton.Command = new Xamarin.Forms.Command(() =>
            {
                OverlayBoxView.IsVisible = false;
                PopupControl.IsVisible = false;
            });
        }
    }
}
