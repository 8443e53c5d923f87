// Stand-in for Xamarin.Essentials (not usable off Android): connectivity, Internet unless the
// environment says the device is offline (ESSENTIALS_OFFLINE=1).
namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        Unknown = 0,
        None = 1,
        Internet = 4
    }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess =>
            HostSettings.Get("ESSENTIALS_OFFLINE", "0") == "1" ? NetworkAccess.None : NetworkAccess.Internet;
    }
}
