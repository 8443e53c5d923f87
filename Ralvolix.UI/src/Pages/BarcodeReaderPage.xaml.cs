/*
 * Hosts a ZXing camera scanner page bound to a BarcodeReaderViewModel. When the view model is set,
 * it configures scanning options, including a camera-resolution picker matched to the display
 * shape, and binds the view model's error interaction to this page. Each error request fills in
 * and shows an overlay popup whose buttons hide it and report the user's choice back through the
 * request's callback. The hardware back button is handed to the view model's close command.
 */
using Ralvolix.Core.ViewModels.BarcodeReader;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Forms.Views;
using System;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Command = Xamarin.Forms.Command;

namespace Ralvolix.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BarcodeReaderPage : MvxContentPage<BarcodeReaderViewModel>
    {
        public MvvmCross.ViewModels.IMvxInteraction<Core.ViewModels.Base.BaseConfirmAction> ErrorInteraction
        {
            get => _errorInteraction;
            // Unhooks the old interaction before hooking the new one, so a rebinding never leaves
            // a stale or doubled handler; null just detaches.
            set
            {
                if (_errorInteraction != null)
                    _errorInteraction.Requested -= ErrorInteractionRequested;
                
                _errorInteraction = value;
                if (_errorInteraction != null)
                    _errorInteraction.Requested += ErrorInteractionRequested;
            }
        }
        MvvmCross.ViewModels.IMvxInteraction<Core.ViewModels.Base.BaseConfirmAction> _errorInteraction;

        public BarcodeReaderPage()
        {
            InitializeComponent();
        }

        // Inherited Methods
        // ------------------------------------------------------------------------

        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();

            //Configure Custom Camera resolution
            ScannerView.Options = new ZXing.Mobile.MobileBarcodeScanningOptions()
            {
                AutoRotate = false,
                TryHarder = true,
                UseFrontCameraIfAvailable = false,
                CameraResolutionSelector = availableResolutions =>
                {
                    // In portrait the display's Height is taken as the width, so the target ratio
                    // is that dimension over the other.
                    double deviceWidth = DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Portrait ? 
                                            DeviceDisplay.MainDisplayInfo.Height : 
                                            DeviceDisplay.MainDisplayInfo.Width;
                    double deviceHeight = DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Portrait ?
                                              DeviceDisplay.MainDisplayInfo.Width : 
                                              DeviceDisplay.MainDisplayInfo.Height;
                    double targetRatio = deviceWidth / deviceHeight;
                    double targetHeight = deviceWidth;
                    // Ranks by closest aspect ratio, then by height nearest targetHeight. Example:
                    // portrait 1080x1920 display gives a target of 1920/1080 ≈ 1.78; 1920x1080 and
                    // 1280x720 both match that ratio, but height gaps are 840 versus 1200, so
                    // 1920x1080 wins. An empty list yields null.
                    return availableResolutions
                        .Select(r => new { resolution = r, aspectRatio = (double)r.Width / r.Height })
                        .Select(e => new { e, aspectRatioDiff  = Math.Abs(e.aspectRatio - targetRatio) })
                        .Select(e => new { e, heightDiff = Math.Abs(e.e.resolution.Height - targetHeight) })
                        .OrderBy(e => e.e.aspectRatioDiff)
                        .ThenBy(e => e.heightDiff)
                        .Select(e => e.e.e.resolution)
                        .FirstOrDefault();
                },
            };

            // The binding set does nothing until Apply is called.
            var set = this.CreateBindingSet<BarcodeReaderPage, BarcodeReaderViewModel>();
            set.Bind(this).For(v => v.ErrorInteraction).To(vm => vm.ErrorInteraction);
            set.Apply();
        }

        protected override bool OnBackButtonPressed()
        {
            ViewModel.CloseCommand.Execute(null);
            // Returning true stops the platform's default back navigation, leaving closing to the
            // view model.
            return true;
        }

        void ErrorInteractionRequested(object sender, MvvmCross.Base.MvxValueEventArgs<Core.ViewModels.Base.BaseConfirmAction> e)
        {
            Core.ViewModels.Base.BaseConfirmAction callback = e.Value;

            // If either control is missing, no popup appears and the callback is never invoked.
            if (OverlayBoxView != null && PopupControl != null)
            {
                OverlayBoxView.IsVisible = true;
                PopupControl.IsVisible = true;

                PopupControl.PopupTitleLabelText = callback.Title;
                PopupControl.PopupMessageLabelText = callback.Message;
                PopupControl.PopupConfirmButtonText = callback.Confirm;
                PopupControl.PopupCancelButtonText = callback.Cancel;
                // Both buttons hide the popup first, then report true for confirm or false for
                // cancel.
                PopupControl.ConfirmButtonCommand = new Command(() =>
                {
                    if (OverlayBoxView != null)
                    {
                        OverlayBoxView.IsVisible = false;
                        PopupControl.IsVisible = false;
                    }

                    callback.ConfirmCallback(true);
                });
                PopupControl.CancelButtonCommand = new Command(() =>
                {
                    if (OverlayBoxView != null)
                    {
                        OverlayBoxView.IsVisible = false;
                        PopupControl.IsVisible = false;
                    }

                    callback.ConfirmCallback(false);
                });
            }
        }
    }
}
