/*
 * MvvmCross plugin that registers the configuration loader and the lateral-flow result handler as
 * lazily constructed singletons.
 */
using MvvmCross;
using MvvmCross.IoC;
using MvvmCross.Plugin;
using DalvoVio.Imaging.Interfaces;

namespace DalvoVio.ResultHandler
{
    [MvxPlugin]
    [Preserve(AllMembers = true)]
    public class Plugin : IMvxPlugin
    {
        public void Load()
        {
            // Each is built on first resolve, and that one instance is then shared.
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IPMFInfoLoaderService, PMFInfoLoader>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IResultHandler, LateralFlowResultHandler>();
        }
    }
}
