using Ralvolix.UI.Pages;
using Xamarin.Forms;

namespace Ralvolix.UI.Controls
{
    /// <summary>
    /// The row of a patient in the patient list (bound to a Patient): the patient's name over the
    /// patient's id, as the patient page's cell template builds it.
    /// </summary>
    public class PatientTemplate : ViewCell
    {
        public PatientTemplate()
        {
            View = ((ViewCell)new PatientSelectionPage.PatientCellTemplate().LoadDataTemplate()).View;
        }
    }
}
