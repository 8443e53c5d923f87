// Stand-in for ZXing.Net.Mobile (not served): the scanning options and the camera resolutions
// that the options' selector picks from.
using System.Collections.Generic;

namespace ZXing.Mobile
{
    public class CameraResolution
    {
        public int Width { get; set; }

        public int Height { get; set; }
    }

    /// <summary>Picks the preview resolution from the camera's; null keeps the camera's default.</summary>
    public delegate CameraResolution CameraResolutionSelectorDelegate(List<CameraResolution> availableResolutions);

    public class MobileBarcodeScanningOptions
    {
        public MobileBarcodeScanningOptions()
        {
            PossibleFormats = new List<BarcodeFormat>();
            DelayBetweenAnalyzingFrames = 150;
            InitialDelayBeforeAnalyzingFrames = 300;
            DelayBetweenContinuousScans = 1000;
        }

        public static MobileBarcodeScanningOptions Default => new MobileBarcodeScanningOptions();

        public CameraResolutionSelectorDelegate CameraResolutionSelector { get; set; }

        /// <summary>The formats to look for; empty for all.</summary>
        public List<BarcodeFormat> PossibleFormats { get; set; }

        public bool? TryHarder { get; set; }

        public bool? PureBarcode { get; set; }

        public bool? AutoRotate { get; set; }

        public bool? UseCode39ExtendedMode { get; set; }

        public string CharacterSet { get; set; }

        public bool? TryInverted { get; set; }

        public bool? UseFrontCameraIfAvailable { get; set; }

        public bool? AssumeGS1 { get; set; }

        public bool DisableAutofocus { get; set; }

        /// <summary>Milliseconds between two frames that are read.</summary>
        public int DelayBetweenAnalyzingFrames { get; set; }

        /// <summary>Milliseconds after the camera starts before the first frame is read.</summary>
        public int InitialDelayBeforeAnalyzingFrames { get; set; }

        /// <summary>Milliseconds after a barcode is read before the next one is raised.</summary>
        public int DelayBetweenContinuousScans { get; set; }

        /// <summary>The reader that these options set up.</summary>
        public BarcodeReaderGeneric BuildBarcodeReader()
        {
            var reader = new BarcodeReaderGeneric();
            if (TryHarder.HasValue)
                reader.Options.TryHarder = TryHarder.Value;
            if (PureBarcode.HasValue)
                reader.Options.PureBarcode = PureBarcode.Value;
            if (AutoRotate.HasValue)
                reader.AutoRotate = AutoRotate.Value;
            if (UseCode39ExtendedMode.HasValue)
                reader.Options.UseCode39ExtendedMode = UseCode39ExtendedMode.Value;
            if (!string.IsNullOrEmpty(CharacterSet))
                reader.Options.CharacterSet = CharacterSet;
            if (TryInverted.HasValue)
                reader.Options.TryInverted = TryInverted.Value;
            if (AssumeGS1.HasValue)
                reader.Options.AssumeGS1 = AssumeGS1.Value;
            if (PossibleFormats != null && PossibleFormats.Count > 0)
                reader.Options.PossibleFormats = new List<BarcodeFormat>(PossibleFormats);
            return reader;
        }
    }
}
