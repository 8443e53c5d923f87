/*
 * Loads the shared style dictionary from its XAML, then adds control templates.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralvolix.UI.Resources
{
    public partial class Styles : ResourceDictionary
    {
        public Styles()
        {
            InitializeComponent();
            // Runs after InitializeComponent has loaded the XAML resources.
            AddControlTemplates();
        }
    }

}
