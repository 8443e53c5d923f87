// Stand-in for Xamarin.Essentials.Interfaces (not served): IPreferences and its implementation over Xamarin.Essentials.Preferences.
namespace Xamarin.Essentials.Interfaces
{
    /// <summary>
    /// Unlike the library, this has only string Get, string or bool Set, and no Clear.
    /// </summary>
    public interface IPreferences
    {
        bool ContainsKey(string key);

        void Remove(string key);

        string Get(string key, string defaultValue);

        void Set(string key, string value);

        void Set(string key, bool value);
    }

    public class PreferencesImplementation : IEssentialsImplementation, IPreferences
    {
        public bool ContainsKey(string key) => Preferences.ContainsKey(key);

        public void Remove(string key) => Preferences.Remove(key);

        public string Get(string key, string defaultValue) => Preferences.Get(key, defaultValue);

        public void Set(string key, string value) => Preferences.Set(key, value);

        public void Set(string key, bool value) => Preferences.Set(key, value);
    }
}
