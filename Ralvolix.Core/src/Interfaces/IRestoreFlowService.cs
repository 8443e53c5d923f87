using Ralvolix.Core.Models;

namespace Ralvolix.Core.Interfaces
{
    /// <summary>
    /// The in-progress test flow, saved so that it can be resumed.
    /// </summary>
    public interface IRestoreFlowService
    {
        void UpdateFlowState(SavedFlowState savedFlowState);

        /// <summary>
        /// Null when no flow is saved or it can't be read.
        /// </summary>
        SavedFlowState GetSavedFlowState();

        void ClearSavedFlowState();

        /// <summary>
        /// Abandons the flow and leaves the test.
        /// </summary>
        void TerminateTestFlow();

        /// <summary>
        /// Steps the saved flow back one stage.
        /// </summary>
        void PreviousTestFlow();
    }
}
