/*
 * Defines one selectable test type, bound to the UI through MvvmCross, with its camera,
 * model-file, profile, control, distance and barcode settings. It also declares the enums used for
 * analysis frequency and scanner state.
 */
using System.Collections.Generic;
using MvvmCross.ViewModels;
using DalvoVio.Imaging.Enums;

namespace DalvoVio.Imaging.Models
{
    public class TestType : MvxNotifyPropertyChanged
    {
        #region Fields

        private bool _isSelected;

        #endregion

        #region Properties

        public bool IsSelected
        {
            get => _isSelected;
            // SetProperty stores the value and raises PropertyChanged only when the value differs,
            // so selection changes reach bound views. The other properties are plain
            // auto-properties and raise no notification.
            set => SetProperty(ref _isSelected, value);
        }
        public string TestName { get; set; }
        public bool FlashRequired { get; set; }
        public bool CameraMacroFocusRequired { get; set; }
        public int[] ReaderResolution { get; set; }
        public string TestImageSource { get; set; }
        public string TestPMFModelFile { get; set; }
        public string TestPMFClassifierFile { get; set; }
        public string TestInterpretationConfigurationFile { get; set; }
        public float TestPMFMinConformanceProbability { get; set; }
        public float TestPMFMaxConformanceProbability { get; set; }
        public int PolynomialBaselineOrder { get; set; }
        public bool ProfileAlignment { get; set; }
        public bool ControlLineCorrection { get; set; }
        public int[] ProfileControlLevels { get; set; }
        /// <summary>
        /// The property is nullable, so an unset scale factor stays distinct from zero.
        /// </summary>
        public double? PMFInitialHScaleFactor { get; set; }
        public int FramesToCapture { get; set; }
        public string ProfileExtractionMode { get; set; }
        public List<int[]> ProfileExtractionInfo { get; set; }
        public string InterpreterAgent { get; set; }
        public bool SaveFullImage { get; set; }
        public bool EnableFlashToggle { get; set; }
        public bool DynamicFocusEnabled { get; set; }
        public bool ControlBaseline { get; set; }
        public double ControlBaselineThreshold { get; set; }
        public bool ControlExposure { get; set; }
        public string PMFAnalysisType { get; set; }
        /// <summary>
        /// The property is stored as a string rather than as an EAnalysisFrequency value.
        /// </summary>
        public string AnalysisFrequency { get; set; }
        public bool CollectionMode { get; set; }
        public BarcodeReadingOptions BarcodeReadingOptions { get; set; }
        public DistanceOptions DistanceOptions { get; set; }
        #endregion
    }
}

namespace DalvoVio.Imaging.Enums
{
    /// <summary>
    /// Preserve with AllMembers keeps every member of this enum from being removed by the linker.
    /// </summary>
    [MvvmCross.Preserve(AllMembers = true)]
    public enum EAnalysisFrequency
    {
        Single,
        PerFrame
    }

    /// <summary>
    /// States shown on the scanner overlay and reported through UpdateScannerState. The detector,
    /// the analysis agent and the scan screen name the same states differently.
    /// </summary>
    public enum ScannerState
    {
        Loading,
        Scanning,
        BarcodeScanning,
        TooFar,
        TooClose,
        AlignmentError,
        ExposureError,
        BaselineError,
        Saving,
        Inconclusive,

        /// <summary>
        /// Each alias shares its base member's value, so it compares equal to that member and
        /// cannot appear as a separate case in the same switch. For example, ReadingDone == Saving
        /// is true.
        /// </summary>
        Initializing = Loading,
        KeepHoldingSteady = Scanning,
        WaitingForConfirmation = Scanning,
        ReadingBarcode = BarcodeScanning,
        CloseOn = TooFar,
        CloseOff = TooClose,
        Reset = AlignmentError,
        NoPatch = AlignmentError,
        ControlFailed = ExposureError,
        OverExposed = ExposureError,
        ReaderNotLevel = BaselineError,
        WaitingBaseLine = BaselineError,
        ReadingDone = Saving
    }
}
