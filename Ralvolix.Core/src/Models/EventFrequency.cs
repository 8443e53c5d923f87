namespace Ralvolix.Core.Models;

/// <summary>
/// Unit of a test type's repeat interval ("frequency_unit"); a calendar event repeats every
/// FrequencyNumber of these. The portal may send the number or the name.
/// </summary>
public enum EventFrequency
{
    Daily = 0,
    Weekly = 1,
    Monthly = 2,
    Yearly = 3
}
