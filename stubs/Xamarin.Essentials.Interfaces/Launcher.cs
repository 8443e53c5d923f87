// Stand-in for Xamarin.Essentials.Interfaces (not served): ILauncher and IPhoneDialer and their implementations.
using System.Threading.Tasks;

namespace Xamarin.Essentials.Interfaces
{
    /// <summary>
    /// Only OpenAsync(string) is here; the library also offers CanOpenAsync and TryOpenAsync.
    /// </summary>
    public interface ILauncher
    {
        Task<bool> OpenAsync(string uri);
    }

    public class LauncherImplementation : IEssentialsImplementation, ILauncher
    {
        public Task<bool> OpenAsync(string uri) => Launcher.OpenAsync(uri);
    }

    public interface IPhoneDialer
    {
        void Open(string number);
    }

    public class PhoneDialerImplementation : IEssentialsImplementation, IPhoneDialer
    {
        public void Open(string number) => PhoneDialer.Open(number);
    }
}
