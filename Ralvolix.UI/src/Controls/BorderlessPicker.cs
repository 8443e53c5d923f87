using Xamarin.Forms;

namespace Ralvolix.UI.Controls
{
    /// <summary>
    /// Custom picker inheriting from base Picker
    /// Picker to leave out underline
    /// </summary>
    public class BorderlessPicker : Picker
    {
    }
}
