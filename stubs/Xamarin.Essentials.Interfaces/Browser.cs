// Stand-in for Xamarin.Essentials.Interfaces (not served): IBrowser and its implementation over Xamarin.Essentials.Browser.
using System.Threading.Tasks;

namespace Xamarin.Essentials.Interfaces
{
    public interface IBrowser
    {
        Task OpenAsync(string uri, BrowserLaunchMode launchMode);
    }

    public class BrowserImplementation : IEssentialsImplementation, IBrowser
    {
        public Task OpenAsync(string uri, BrowserLaunchMode launchMode) => Browser.OpenAsync(uri, launchMode);
    }
}
