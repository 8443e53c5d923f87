namespace Ralvolix.Core.Enums
{
    /// <summary>
    /// Where a saved test flow resumes.
    /// </summary>
    public enum FlowSteps
    {
        /// <summary>
        /// Zero, so a saved state whose step was never set resumes at patient selection.
        /// </summary>
        PatientSelection = 0,
        TestSelection = 1,

        /// <summary>
        /// The configured instruction and timer stages.
        /// </summary>
        DynamicStages = 2
    }
}
