// Stand-in for Xamarin.Essentials.Interfaces (not served): IConnectivity and its implementation over Xamarin.Essentials.Connectivity.
namespace Xamarin.Essentials.Interfaces
{
    public interface IConnectivity
    {
        NetworkAccess NetworkAccess { get; }
    }

    public class ConnectivityImplementation : IEssentialsImplementation, IConnectivity
    {
        public NetworkAccess NetworkAccess => Connectivity.NetworkAccess;
    }
}
