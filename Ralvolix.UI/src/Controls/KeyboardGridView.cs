using Xamarin.Forms;

namespace Ralvolix.UI.Controls
{
    /// <summary>
    /// The grid of a page with a text editor at its foot. On the phone the window pans for the
    /// soft keyboard (the activity's adjustResize), so the grid lays its rows out as any grid does.
    /// </summary>
    public class KeyboardGridView : Grid
    {
    }
}
