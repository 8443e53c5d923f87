namespace Ralvolix.Core.ViewModels.PinEntry
{
    /// <summary>
    /// Whether the PIN is being created, confirmed or entered; the page calls entry Enter.
    /// </summary>
    public enum PinMode
    {
        Create,
        Confirm,
        Entry,

        Enter = Entry
    }

    /// <summary>
    /// Why the last PIN was refused; the page calls a failed confirmation Mismatch and a wrong PIN
    /// Invalid.
    /// </summary>
    public enum PinError
    {
        NoError,
        NoMatch,
        NotRecognised,

        Mismatch = NoMatch,
        Invalid = NotRecognised
    }
}
