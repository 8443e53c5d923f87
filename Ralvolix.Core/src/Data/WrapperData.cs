namespace Ralvolix.Core.Data
{
    /// <summary>
    /// Launch state from the calling app, held process-wide until wiped.
    /// </summary>
    public static class WrapperData
    {
        // used when we are running as a test wrapper (i.e. not native)
        public static bool IsLegacyWrapper { get; set; }

        // Indicates that we are running in wrapper mode (wrapper can currently be web or legacy)
        // if IsWrapper == true, then either IsLegacyWrapper = true (i.e. app was called via legacy wrapper
        // or IsWebWrapper = true (i.e. app was called via the web)
        public static bool IsWrapper { get; set; }

        // True if the app was called via the web (i.e. SDK).
        public static bool IsWebWrapper { get; set; }

        // output parameters to be returned when run in wrapper mode
        public static string ApiToken { get; set; }

        public static string Username { get; set; }

        public static string Server { get; set; }

        public static string IntendedTestType { get; set; }

        public static string ReturnUrl { get; set; }

        /* These two are use for the legacy wrapper (not web wrapper) where the SDK wants the
         * app to callback to the platform specific class function after an activity has completed.
         */
        public static string WrapperCallbackPackage { get; set; }
        public static string WrapperCallbackClass { get; set; }

        /// <summary>
        /// Resets every flag and output value so a later launch starts from nothing.
        /// </summary>
        public static void WipeWrapperData()
        {
            IsLegacyWrapper = false;
            IsWrapper = false;
            IsWebWrapper = false;
            ApiToken = null;
            Username = null;
            Server = null;
            IntendedTestType = null;
            ReturnUrl = null;
            WrapperCallbackPackage = null;
            WrapperCallbackClass = null;
        }
    }
}
