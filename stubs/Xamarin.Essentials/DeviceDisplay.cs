// Stand-in for Xamarin.Essentials (not usable off Android): the main display, its size in pixels and its
// density from the environment (ESSENTIALS_DISPLAY_WIDTH, _HEIGHT, _DENSITY; default a 1080x2400 phone).
using System.Globalization;

namespace Xamarin.Essentials
{
    public enum DisplayOrientation
    {
        Unknown = 0,
        Portrait = 1,
        Landscape = 2
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density, DisplayOrientation orientation)
        {
            Width = width;
            Height = height;
            Density = density;
            Orientation = orientation;
        }

        public double Width { get; }

        public double Height { get; }

        public double Density { get; }

        public DisplayOrientation Orientation { get; }
    }

    public static class DeviceDisplay
    {
        /// <summary>
        /// The display in pixels; portrait unless it is wider than high.
        /// </summary>
        public static DisplayInfo MainDisplayInfo
        {
            get
            {
                var width = Read("ESSENTIALS_DISPLAY_WIDTH", 1080);
                var height = Read("ESSENTIALS_DISPLAY_HEIGHT", 2400);
                var density = Read("ESSENTIALS_DISPLAY_DENSITY", 2.625);
                var orientation = width > height ? DisplayOrientation.Landscape : DisplayOrientation.Portrait;
                return new DisplayInfo(width, height, density, orientation);
            }
        }

        private static double Read(string name, double fallback)
        {
            var text = HostSettings.Get(name, null);
            return text != null && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var value) && value > 0
                ? value
                : fallback;
        }
    }
}
