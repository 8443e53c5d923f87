namespace Ralvolix.Core.Models;

/// <summary>
/// Who recorded a result. The test flow sets Self or Clinical; a downloaded result is marked
/// Patient or Subject, which are the same two values.
/// </summary>
public enum ResultSource
{
    /// <summary>
    /// The patient tested themself.
    /// </summary>
    Self = 0,

    /// <summary>
    /// Clinic staff tested the patient.
    /// </summary>
    Clinical = 1,

    Patient = Self,
    Subject = Clinical
}
