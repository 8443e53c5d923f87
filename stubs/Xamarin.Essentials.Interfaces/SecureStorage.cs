// Stand-in for Xamarin.Essentials.Interfaces (not served): ISecureStorage and its implementation over Xamarin.Essentials.SecureStorage.
using System.Threading.Tasks;

namespace Xamarin.Essentials.Interfaces
{
    /// <summary>
    /// Unlike the library's interface, there is no RemoveAll here.
    /// </summary>
    public interface ISecureStorage
    {
        Task<string> GetAsync(string key);

        Task SetAsync(string key, string value);

        bool Remove(string key);
    }

    public class SecureStorageImplementation : IEssentialsImplementation, ISecureStorage
    {
        public Task<string> GetAsync(string key) => SecureStorage.GetAsync(key);

        public Task SetAsync(string key, string value) => SecureStorage.SetAsync(key, value);

        public bool Remove(string key) => SecureStorage.Remove(key);
    }
}
