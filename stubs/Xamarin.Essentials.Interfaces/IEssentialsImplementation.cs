// Stand-in for Xamarin.Essentials.Interfaces (not served): the marker interface of the implementations, by which
// DalvoVio.Essentials finds this assembly and leaves the marker itself out of the registrations.
namespace Xamarin.Essentials.Interfaces
{
    public interface IEssentialsImplementation
    {
    }
}
