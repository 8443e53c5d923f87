/*
 * When the plugin loads, registers the Android camera-info and image-capture implementations as
 * lazily built singletons in the MvvmCross container, so the first resolve of each interface
 * constructs its instance.
 */
using MvxMvvm = MvvmCross;
using MvvmCross.IoC;
using MvvmCross.Plugin;
using DalvoVio.Imaging.Interfaces;
using JalmeTix.Imaging.Android;

namespace DalvoVio.PMFImageCapture.Platforms.Android
{
    [MvxPlugin]
    [MvvmCross.Preserve(AllMembers = true)]
    public class Plugin : IMvxPlugin

    {
        public void Load()
        {
            MvxMvvm.Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ICameraInfo, CameraInfo>();
            MvxMvvm.Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IImageCapture<EvrimexImage>, ImageCapture<EvrimexImage>>();
        }
    }
}
