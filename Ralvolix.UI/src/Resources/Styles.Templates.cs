using Xamarin.Forms;

namespace Ralvolix.UI.Resources
{
    public partial class Styles
    {
        /// <summary>
        /// Keys the control templates that the pieces build in code, so that pages find them by
        /// name; each templated control gets fresh views from its template.
        /// </summary>
        private void AddControlTemplates()
        {
            Add("ConfirmationPopUpControlTemplate", new ControlTemplate(() => PopupTemplate.CreateContent()));
            Add("UsernameEntryTemplateWithIcon", new ControlTemplate(LoadValidatedEntryTemplate));
            // The password template looks its styles up through this dictionary, then the app's.
            Add("PasswordEntryTemplateWithIcon", new ControlTemplate(new PasswordEntryTemplate { root = this, parentValues = new object[] { this } }.LoadDataTemplate));
        }

        private sealed partial class PasswordEntryTemplate
        {
            internal object[] parentValues;
            internal Styles root;
        }
    }
}
