namespace Ralvolix.Core.Models;

/// <summary>
/// Phase of a timed scan, which sets the timer button text, colour and progress.
/// </summary>
public enum ScanState
{
    /// <summary>
    /// Not started.
    /// </summary>
    Default = 0,
    ConfigurationScanning = 1,
    TestScanning = 2,

    /// <summary>
    /// The timer has run out and the test can still be read.
    /// </summary>
    WindowOfOpportunity = 3,
    Paused = 4,
    Analysing = 5,
    Complete = 6,

    /// <summary>
    /// The scanned QR code was not accepted.
    /// </summary>
    InvalidQr = 7
}
