namespace Ralvolix.Core.Models;

/// <summary>
/// Kind of portal account. The portal sends the name ("PATIENT_USER"), so each value's
/// first-declared name is the portal's. The later names are the ones the UI converters use:
/// Clinician and Admin always go together there, for the clinic staff who must not see blinded
/// results, and BasicEmail and BasicId for the patients.
/// </summary>
public enum UserType
{
    PATIENT_USER = 0,
    CLINICAL_USER = 1,

    /// <summary>
    /// Counts as a clinic and a QC user, and skips the app version check and batch expiry.
    /// </summary>
    DEVELOPMENT_USER = 2,

    /// <summary>
    /// Counts as a clinic user.
    /// </summary>
    QC_USER = 3,

    Clinician = CLINICAL_USER,
    Admin = CLINICAL_USER,
    BasicEmail = PATIENT_USER,
    BasicId = PATIENT_USER
}
