// Stand-in for Mono.Android (the Android host): the Google Play services check that the app makes
// before it sets up push notifications. The device has Play services unless DEVICE_PLAY_SERVICES
// names a ConnectionResult (e.g. "ServiceMissing" or its number).
using System;
using Android.Content;

namespace Android.Gms.Common
{
    public class ConnectionResult : Java.Lang.Object
    {
        public const int Success = 0;
        public const int ServiceMissing = 1;
        public const int ServiceVersionUpdateRequired = 2;
        public const int ServiceDisabled = 3;
        public const int ServiceInvalid = 9;

        internal static string Name(int code)
        {
            switch (code)
            {
                case Success:
                    return "SUCCESS";
                case ServiceMissing:
                    return "SERVICE_MISSING";
                case ServiceVersionUpdateRequired:
                    return "SERVICE_VERSION_UPDATE_REQUIRED";
                case ServiceDisabled:
                    return "SERVICE_DISABLED";
                case ServiceInvalid:
                    return "SERVICE_INVALID";
                default:
                    return "UNKNOWN_ERROR_CODE(" + code + ")";
            }
        }
    }

    public class GoogleApiAvailability : Java.Lang.Object
    {
        private GoogleApiAvailability()
        {
        }

        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        public virtual int IsGooglePlayServicesAvailable(Context context)
        {
            var setting = System.Environment.GetEnvironmentVariable("DEVICE_PLAY_SERVICES");
            if (string.IsNullOrWhiteSpace(setting))
                return ConnectionResult.Success;
            if (int.TryParse(setting, out var code))
                return code;
            var field = typeof(ConnectionResult).GetField(setting.Trim(), System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.IgnoreCase);
            return field != null ? (int)field.GetValue(null) : ConnectionResult.ServiceInvalid;
        }

        /// <summary>The errors that the user can mend (install, update or enable Play services).</summary>
        public virtual bool IsUserResolvableError(int errorCode) =>
            errorCode == ConnectionResult.ServiceMissing
            || errorCode == ConnectionResult.ServiceVersionUpdateRequired
            || errorCode == ConnectionResult.ServiceDisabled
            || errorCode == ConnectionResult.ServiceInvalid;

        public virtual string GetErrorString(int errorCode) => ConnectionResult.Name(errorCode);
    }
}

namespace Android.Gms.Common.Apis
{
    /// <summary>The status codes of Play services calls (the namespace MainActivity names).</summary>
    public static class CommonStatusCodes
    {
        public const int Success = 0;
    }
}
