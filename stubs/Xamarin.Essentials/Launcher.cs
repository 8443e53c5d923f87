// Stand-in for Xamarin.Essentials (not usable off Android): the launcher and the phone dialer write
// to the device log what they would open.
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        public static Task<bool> OpenAsync(string uri)
        {
            DeviceLog.Write("Launcher", "would open " + uri);
            return Task.FromResult(true);
        }
    }

    public static class PhoneDialer
    {
        public static void Open(string number)
        {
            DeviceLog.Write("PhoneDialer", "would call " + number);
        }
    }
}
