/*
 * Sets this page's title from the view model's flow index and reacts to an abort message by hiding
 * the popup and overlay and stopping the view model's animation. Subscriptions are made each time
 * the page appears, and the abort message subscription is released when it disappears.
 */
using Ralvolix.Core.Core;
using Ralvolix.Core.Resources;
using Ralvolix.Core.ViewModels.Instructions;

using Microsoft.Extensions.Logging;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralvolix.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InstructionPage : BaseContentPage<InstructionViewModel>
    {
        public InstructionPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ViewModel.Subscribe(nameof(ViewModel.CurrentFlowIndex), () =>
            {
                switch (ViewModel.CurrentFlowIndex)
                {
                    // Any index other than 1 or 2, including out-of-range values, falls back to
                    // the classic-school title.
                    default:
                    case 0:
                        Title = Localization.String_ClassicSchool;
                        break;
                    case 1:
                        Title = Localization.String_TechnicalDiving;
                        break;
                    case 2:
                        Title = Localization.String_AdvancedTrimix;
                        break;
                }
            });

            MessagingCenter.Subscribe<object>(this, Constants.Subscribers.ON_ABORTED, OnAbortHandle);
            // OnAppearing runs on every return to the page, so the count check keeps tap
            // recognizers from piling up.
            if (0 == AbortPopup.GestureRecognizers.Count)
            {
                AbortPopup.GestureRecognizers.Add(new TapGestureRecognizer());
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Pairs with the subscription in OnAppearing, so a later appearance does not register
            // this page twice.
            MessagingCenter.Unsubscribe<object>(this, Constants.Subscribers.ON_ABORTED);
        }

        private void OnAbortHandle(object sender)
        {
            ViewModel.Log?.LogDebug("OnAbortHandle");

            AbortPopup.IsVisible = false;
            Overlay.IsVisible = false;
            Overlay.Opacity = 0.0f;
            ViewModel.StopAnimation(true);
        }
    }
}
