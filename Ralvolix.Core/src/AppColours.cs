/*
 * Holds the app's Xamarin.Forms colour palette as static properties. Each getter builds a new
 * Color on every read, from a hex string or RGB bytes. Eight-digit hex values are ARGB with alpha
 * first, six-digit ones are opaque. A few entries forward to others, so changing the target also
 * changes the alias.
 */
using Xamarin.Forms;

namespace Ralvolix.Core
{
    public static class AppColours
    {
        public static Color PrimaryColor => Color.FromHex("#4c555a");
        public static Color PrimaryDarkColor => Color.FromHex("#242c31");
        public static Color PrimaryLightColor => Color.FromHex("#788187");
        public static Color AccentColor => Color.FromHex("#24b780");
        public static Color AccentDarkColor => Color.FromHex("#008653");
        public static Color AccentLightColor => Color.FromHex("#64eab0");
        public static Color PrimaryTextColor => Color.FromHex("#000000");
        public static Color SecondaryTextColor => Color.FromHex("#ffffff");
        public static Color InvalidEntryColor => Color.FromHex("#CC3366");
        /// <summary>
        /// Forwards to DarkGrey, so editing DarkGrey recolours valid entries too.
        /// </summary>
        public static Color ValidEntryColor => DarkGrey;


        public static Color Black => Color.FromHex("#FF000000");
        /// <summary>
        /// The leading byte is alpha: 0x33 = 51, 51/255 = 20% black, matching the suffix. Black30
        /// works the same way: 0x4D = 77, about 30%.
        /// </summary>
        public static Color Black20 => Color.FromHex("#33000000");
        public static Color Black30 => Color.FromHex("#4D000000");
        public static Color BrownGrey => Color.FromHex("#979797");
        public static Color BrownishOrange => Color.FromHex("#FFC27B23");
        public static Color BrownishOrange40 => Color.FromHex("#66C27B23");
        public static Color BrownishRed => Color.FromHex("#FF9E261C");
        public static Color BrownishRed40 => Color.FromHex("#669E261C");
        /// <summary>
        /// Solid variants are six-digit, fully opaque hex values.
        /// </summary>
        public static Color BrownishRed10Solid => Color.FromHex("#F5E9E7");
        public static Color BrownishRed6Solid => Color.FromHex("#F9F2F1");
        public static Color Cerulean => Color.FromHex("#FF0580B7");
        public static Color DarkGrey => Color.FromHex("#FF2C2C2E");
        public static Color DarkGrey10 => Color.FromHex("#1A2C2C2E");
        public static Color DarkGrey40 => Color.FromHex("#662C2C2E");
        public static Color DarkishBlue => Color.FromHex("#024C97");
        public static Color DarkishBlue6 => Color.FromHex("#0F024C97");
        public static Color DarkishBlue6Solid => Color.FromHex("#F0F4F9");
        public static Color DarkishBlue10 => Color.FromHex("#1A024C97");
        public static Color DarkishBlue10Solid => Color.FromHex("#E5EDF4");
        public static Color DarkishBlue30 => Color.FromHex("#4D024C97");
        public static Color DarkishBlue40 => Color.FromHex("#66024C97");
        public static Color GreenishTeal => Color.FromHex("#FF31C483");
        public static Color GreenishTeal10 => Color.FromHex("#1A31C483");
        public static Color BlueGrey => Color.FromHex("#8E8E93");
        public static Color LightBlueGrey => Color.FromHex("#FFD1D1D6");
        public static Color LightPeach10 => Color.FromHex("#1AFBBEBE");
        public static Color Peach10 => Color.FromHex("#1AE8BB94");
        public static Color PaleGrey => Color.FromHex("#FFF2F2F7");
        public static Color Spruce => Color.FromHex("#FF0F6B42");
        public static Color Spruce40 => Color.FromHex("#660F6B42");
        public static Color White => Color.FromHex("#FFFFFFFF");
        public static Color White80 => Color.FromHex("#CCFFFFFF");


        /// <summary>
        /// FromRgb takes 0–255 byte values and gives full opacity. High is red 255, green 51, blue
        /// 0.
        /// </summary>
        public static Color High => Color.FromRgb(255, 51, 0);
        public static Color Moderate => Color.FromRgb(255, 204, 0);
        public static Color Normal => Color.FromRgb(0, 153, 51);
        /// <summary>
        /// Blinded and Invalid reuse palette colours instead of defining new ones.
        /// </summary>
        public static Color Blinded => AppColours.DarkishBlue;
        public static Color Invalid => BlueGrey;
    }
}
