/*
 * Declares the regulatory information page's named views and builds the page. The constructor runs
 * InitializeComponent, which gives these fields their views, so they are null until it has run.
 */
using Xamarin.Forms;

namespace Ralvolix.UI.Pages
{
    public partial class RegulatoryInfoPage
    {
        // The views that the code-built InitializeComponent names.
        private Grid NavBar;
        private ImageButton BackButton;
        private Label CalAppTitle;
        private Label CalAppContent;
        private Label ConformityContentLabel;
        private Label USContentLabel;
        private Label CopyrightLabel;

        public RegulatoryInfoPage()
        {
            InitializeComponent();
        }
    }
}
