// Stand-in for ZXing.Net.Mobile.Forms (not served): the Forms scanner view. Its Android renderer
// (ZXingScannerViewRenderer) films while the view is on screen and IsScanning is set, and raises
// each barcode it reads through RaiseScanResult: the OnScanResult event and ScanResultCommand.
using System;
using System.Windows.Input;
using Xamarin.Forms;
using ZXing.Mobile;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerView : View
    {
        public delegate void ScanResultDelegate(Result result);

        public static readonly BindableProperty OptionsProperty =
            BindableProperty.Create(nameof(Options), typeof(MobileBarcodeScanningOptions), typeof(ZXingScannerView), MobileBarcodeScanningOptions.Default);

        public static readonly BindableProperty IsScanningProperty =
            BindableProperty.Create(nameof(IsScanning), typeof(bool), typeof(ZXingScannerView), false);

        public static readonly BindableProperty IsTorchOnProperty =
            BindableProperty.Create(nameof(IsTorchOn), typeof(bool), typeof(ZXingScannerView), false);

        public static readonly BindableProperty IsAnalyzingProperty =
            BindableProperty.Create(nameof(IsAnalyzing), typeof(bool), typeof(ZXingScannerView), true);

        public static readonly BindableProperty HasTorchProperty =
            BindableProperty.Create(nameof(HasTorch), typeof(bool), typeof(ZXingScannerView), false);

        public static readonly BindableProperty ResultProperty =
            BindableProperty.Create(nameof(Result), typeof(Result), typeof(ZXingScannerView), default(Result));

        public static readonly BindableProperty ScanResultCommandProperty =
            BindableProperty.Create(nameof(ScanResultCommand), typeof(ICommand), typeof(ZXingScannerView), default(ICommand));

        public event ScanResultDelegate OnScanResult;

        public event Action<int, int> AutoFocusRequested;

        public MobileBarcodeScanningOptions Options
        {
            get => (MobileBarcodeScanningOptions)GetValue(OptionsProperty);
            set => SetValue(OptionsProperty, value);
        }

        public bool IsScanning
        {
            get => (bool)GetValue(IsScanningProperty);
            set => SetValue(IsScanningProperty, value);
        }

        public bool IsTorchOn
        {
            get => (bool)GetValue(IsTorchOnProperty);
            set => SetValue(IsTorchOnProperty, value);
        }

        public bool IsAnalyzing
        {
            get => (bool)GetValue(IsAnalyzingProperty);
            set => SetValue(IsAnalyzingProperty, value);
        }

        public bool HasTorch
        {
            get => (bool)GetValue(HasTorchProperty);
            set => SetValue(HasTorchProperty, value);
        }

        public Result Result
        {
            get => (Result)GetValue(ResultProperty);
            set => SetValue(ResultProperty, value);
        }

        public ICommand ScanResultCommand
        {
            get => (ICommand)GetValue(ScanResultCommandProperty);
            set => SetValue(ScanResultCommandProperty, value);
        }

        /// <summary>A barcode was read: Result takes it, then OnScanResult and ScanResultCommand hear of it.</summary>
        public void RaiseScanResult(Result result)
        {
            Result = result;
            OnScanResult?.Invoke(Result);
            var command = ScanResultCommand;
            if (command != null && command.CanExecute(Result))
                command.Execute(Result);
        }

        public void ToggleTorch() => IsTorchOn = !IsTorchOn;

        public void AutoFocus() => AutoFocusRequested?.Invoke(-1, -1);

        public void AutoFocus(int x, int y) => AutoFocusRequested?.Invoke(x, y);
    }
}
