// Stand-in for ZXing.Net.Mobile.Forms (not served): the Android start-up of the Forms scanner.
// On Android, Init keeps the scanner's renderers in the linked app; off device there is no linker
// and nothing to keep.
namespace ZXing.Net.Mobile.Forms.Android
{
    public static class Platform
    {
        public static void Init()
        {
        }
    }
}
