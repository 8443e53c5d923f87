using Ralvolix.Core;
using Xamarin.Forms;

namespace Ralvolix.UI.Controls
{
    /// <summary>A round key of the PIN pad: its Text is the digit, its Command takes CommandParameter.</summary>
    public class PinButton : Button
    {
        public PinButton()
        {
            FontSize = 28;
            FontFamily = "SFProMedium";
            HeightRequest = 64;
            WidthRequest = 64;
            CornerRadius = 32;
            Padding = 0;
            HorizontalOptions = LayoutOptions.Center;
            VerticalOptions = LayoutOptions.Center;
            BackgroundColor = AppColours.DarkishBlue6Solid;
            TextColor = AppColours.DarkishBlue;
        }
    }
}
