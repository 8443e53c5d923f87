using Xamarin.Forms;

namespace Ralvolix.UI.Resources
{
    /// <summary>
    /// Styles of the result, profile, support and policy pages; the XAML-generated half supplies
    /// InitializeComponent and the styles.
    /// </summary>
    public partial class StylesGroupB : ResourceDictionary
    {
        public StylesGroupB()
        {
            InitializeComponent();
        }
    }
}
