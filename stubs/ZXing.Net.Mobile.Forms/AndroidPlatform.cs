// Stand-in for ZXing.Net.Mobile.Forms (not served): the Android start-up of the Forms scanner.
// On Android, Init keeps the scanner's renderers in the linked app; off device there is no linker,
// and Init registers the scanner view's renderer with Forms (as its ExportRenderer says), whether
// or not Forms has scanned this assembly yet.
namespace ZXing.Net.Mobile.Forms.Android
{
    public static class Platform
    {
        public static void Init()
        {
            Xamarin.Forms.Internals.Registrar.Registered.Register(typeof(ZXingScannerView), typeof(ZXingScannerViewRenderer));
        }
    }
}
