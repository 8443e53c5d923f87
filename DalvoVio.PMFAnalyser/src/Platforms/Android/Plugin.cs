/*
 * When the plugin loads, it registers the PMF analyser and this analysis agent as lazily
 * constructed singletons in the MvvmCross IoC container.
 */
using MvvmCross;
using MvvmCross.IoC;
using MvvmCross.Plugin;
using DalvoVio.Imaging.Interfaces;

using DalvoVio.PMFAnalyser;

namespace DalvoVio.PMFAnalyser.Platforms.Android
{
    [MvxPlugin]
    [Preserve(AllMembers = true)]
    public class Plugin : IMvxPlugin
    {
        public void Load()
        {
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IAnalyser, PMFAnalyser>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IAnalysisAgent, PMFAnalysisAgent>();
        }
    }
}
