namespace Ralvolix.Core.Models;

/// <summary>
/// Band of a calprotectin result. The name goes to the portal in upper case ("NORMAL") and is
/// parsed back ignoring case, so each value's first-declared name is the one the portal knows.
/// The last four names are the ones the upload icon converter uses; each is the same value as the
/// band it shows in the same colour.
/// </summary>
public enum CalprotectinStatus
{
    /// <summary>
    /// No interpretation yet, or an unknown portal value.
    /// </summary>
    Unset = 0,
    Normal = 1,
    Moderate = 2,
    High = 3,
    Invalid = 4,

    /// <summary>
    /// Green, as Normal.
    /// </summary>
    Negative = Normal,

    /// <summary>
    /// Amber, as Moderate.
    /// </summary>
    Positive = Moderate,

    /// <summary>
    /// Red, as High.
    /// </summary>
    PositiveNegative = High,

    /// <summary>
    /// Grey, as Invalid.
    /// </summary>
    Failed = Invalid
}
