/*
 * When MvvmCross loads this plugin, it registers the Xamarin.Essentials implementation types so
 * that each interface resolves to one shared instance, created on first use.
 */
using MvvmCross;
using MvvmCross.IoC;
using MvvmCross.Plugin;
using Xamarin.Essentials.Interfaces;

namespace DalvoVio.Essentials
{
    [MvxPlugin]
    [Preserve(AllMembers = true)]
    public class Plugin : IMvxPlugin
    {
        public void Load()
        {
            // Each creatable type in that assembly is registered under the interfaces it
            // implements, except the shared IEssentialsImplementation marker, which would
            // otherwise be claimed by many types.
            typeof(IEssentialsImplementation).Assembly.CreatableTypes()
                .AsInterfaces().ExcludeInterfaces(typeof(IEssentialsImplementation))
                .RegisterAsLazySingleton();
        }
    }
}
