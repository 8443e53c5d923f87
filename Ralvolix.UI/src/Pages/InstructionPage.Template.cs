using Ralvolix.Core.ViewModels.Instructions;
using Xamarin.Forms;

namespace Ralvolix.UI.Pages
{
    public partial class InstructionPage : BaseContentPage<InstructionViewModel>
    {
        // Set by InitializeComponent (the page builds its layout in code): the page as the step
        // template finds it by name, and the abort popup over its overlay.
        private InstructionPage InstructionsPageRef;
        private ContentView Overlay;
        private StackLayout AbortPopup;
        private Button AbortPopupCancel;
        private Button AbortPopupConfirm;

        /// <summary>The view of one instruction step (bound to an InstructionModel), fresh for each.</summary>
        private object LoadInstructionTemplate() => new StepTemplate { root = this, parentValues = new object[] { this } }.LoadDataTemplate();

        private sealed partial class StepTemplate
        {
            internal object[] parentValues;
            internal InstructionPage root;
        }
    }
}
