namespace Ralvolix.Core.Enums
{
    /// <summary>
    /// The portal's verdict on the running app version. Binds from the name or the number.
    /// </summary>
    public enum AppVersionStatus
    {
        /// <summary>
        /// Also what a failed or skipped check leaves, so startup carries on.
        /// </summary>
        Latest = 0,

        /// <summary>
        /// An update is offered once per run.
        /// </summary>
        NotLatest = 1,

        /// <summary>
        /// Startup stops until the app is updated.
        /// </summary>
        NotSupported = 2
    }
}
