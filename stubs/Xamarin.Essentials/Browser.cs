// Stand-in for Xamarin.Essentials (not usable off Android): the browser writes to the device log what it
// would open.
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum BrowserLaunchMode
    {
        SystemPreferred = 0,
        External = 1
    }

    public static class Browser
    {
        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            DeviceLog.Write("Browser", "would open " + uri + " (" + launchMode + ")");
            return Task.CompletedTask;
        }
    }
}
