/*
 * Registers PMFDetector as the single, lazily created IDetector<EvrimexImage>, so every resolve
 * shares one detector and its reading state.
 */
using MvvmCross;
using MvvmCross.IoC;
using MvvmCross.Plugin;
using DalvoVio.Imaging.Interfaces;
using JalmeTix.Imaging.Android;

namespace DalvoVio.PMFDetector.Platforms.Android;

[MvxPlugin]
[Preserve(AllMembers = true)]
public class Plugin : IMvxPlugin
{
    public void Load()
    {
        Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IDetector<EvrimexImage>, PMFDetector>();
    }
}
