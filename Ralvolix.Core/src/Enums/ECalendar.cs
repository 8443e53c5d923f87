namespace Ralvolix.Core.Enums
{
    /// <summary>
    /// Outcome of adding the next-test event to the phone's calendar.
    /// </summary>
    public enum ECalendar
    {
        Added = 0,

        /// <summary>
        /// Calendar write permission was not granted, so nothing was written.
        /// </summary>
        NoPermissions = 1
    }
}
