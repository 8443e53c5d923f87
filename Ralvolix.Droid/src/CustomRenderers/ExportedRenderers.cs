using Xamarin.Forms;

// The Android renderers of the app's custom Forms views, as the platform looks them up: the
// borderless picker (TestSelectionPage) and the camera preview of the scan (ImageCapturePage).
[assembly: ExportRenderer(typeof(Ralvolix.UI.Controls.BorderlessPicker), typeof(Ralvolix.Droid.CustomRenderers.BorderlessPickerRenderer))]
[assembly: ExportRenderer(typeof(DalvoVio.PMFImageCapture.ScanPreviewView), typeof(DalvoVio.PMFImageCapture.Platforms.Android.ScanPreviewViewRenderer))]
