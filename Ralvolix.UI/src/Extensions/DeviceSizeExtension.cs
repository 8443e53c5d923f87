/*
 * XAML markup extension that returns one of several configured values, chosen by whether the
 * screen counts as small and by the platform. Construction measures the screen. ProvideValue then
 * checks the platform pairs and picks from either the Small set or the General set.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralvolix.UI.Extensions
{
    public class DeviceSizeExtension : IMarkupExtension
    {
        /// <summary>
        /// Static, so each new instance re-measures and overwrites the flag shared by all
        /// instances.
        /// </summary>
        static bool _isSmall;

        public DeviceSizeExtension()
        {
            _isSmall = IsASmallDevice();
        }

        // Platform specific options
        public object? SmallAndroid { get; set; }
        public object? SmallIos { get; set; }

        // Cross platform options
        public object? Small { get; set; }
        public object? GeneralAndroid { get; set; }
        public object? GeneralIos { get; set; }
        public object? General { get; set; }
        public object? Large { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            // Platform values come in pairs: setting just one of SmallAndroid and SmallIos, or of
            // GeneralAndroid and GeneralIos, throws.
            if (SmallAndroid == null != (SmallIos == null))
                throw new ArgumentException("When using platform dependent Small size options, both SmallAndroid and SmallIos options need to be set");

            if (GeneralAndroid == null != (GeneralIos == null))
                throw new ArgumentException("When using platform dependent General size options, both GeneralAndroid and GeneralIos options need to be set");

            return _isSmall ? GetSizedValue(Small, SmallAndroid, SmallIos) : GetSizedValue(General, GeneralAndroid, GeneralIos);

        }

        static bool IsASmallDevice()
        {
            var mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
            // On iOS a height of at most 1334 pixels counts as small.
            if (Device.RuntimePlatform == "iOS")
            {
                return mainDisplayInfo.Height <= 1334;
            }
            var width = mainDisplayInfo.Width;
            var height = mainDisplayInfo.Height;
            var density = mainDisplayInfo.Density;
            // Elsewhere a device is small when its height is under 1920, or exactly 1920 at
            // density 3 or more, or when its aspect ratio rounded to two places is below 1.78. For
            // example, 1080x2340 gives 2.17 and is not small.
            var dAspectRatio = Math.Round(height / width, 2);

            return density >= 3
                ? height <= 1920 || dAspectRatio < Math.Round((16D / 9), 2)
                : height < 1920 || dAspectRatio < Math.Round((16D / 9), 2);
        }

        // We could also double check if it's a phone or tablet but as far as sizing for now we don't need to.
        object GetSizedValue(object? value, object? android, object? ios)
            => android == null || ios == null ? value : Device.RuntimePlatform == Device.Android ? android : ios;

    }

    public class DeviceSizeExtension<T> : DeviceSizeExtension, IMarkupExtension<T>
    {
        /// <summary>
        /// The cast requires the chosen value to be a T; a null chosen value throws when T is a
        /// value type.
        /// </summary>
        T IMarkupExtension<T>.ProvideValue(IServiceProvider serviceProvider)
        {
            return (T)ProvideValue(serviceProvider);
        }
    }
}
