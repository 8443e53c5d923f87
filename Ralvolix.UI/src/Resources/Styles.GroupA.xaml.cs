using Xamarin.Forms;

namespace Ralvolix.UI.Resources
{
    /// <summary>
    /// Styles of the PIN, test-flow, scan and dashboard pages; the XAML-generated half supplies
    /// InitializeComponent and the styles.
    /// </summary>
    public partial class StylesGroupA : ResourceDictionary
    {
        public StylesGroupA()
        {
            InitializeComponent();
        }
    }
}
