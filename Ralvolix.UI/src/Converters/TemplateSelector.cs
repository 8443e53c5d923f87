/*
 * Chooses a carousel page template from the item's TemplateType and from whether the device counts
 * as large, out of six templates assigned from XAML. On devices that are not large it also renames
 * the item's Image by appending "_small" before choosing, so selecting a template changes the item
 * itself. The chosen template is kept in a private property between calls.
 */
using Ralvolix.Core.Models;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Ralvolix.UI.Converters
{
    public class TemplateSelector : DataTemplateSelector
    {
        public DataTemplate StandardTemplate { get; set; }
        public DataTemplate StandardLargeTemplate { get; set; }
        public DataTemplate ValidTemplate { get; set; }
        public DataTemplate ValidLargeTemplate { get; set; }
        public DataTemplate InvalidTemplate { get; set; }
        public DataTemplate InvalidLargeTemplate { get; set; }

        /// <summary>
        /// The value is recalculated from the main display on every access. On iOS the screen is
        /// large when its height is over 1920. Elsewhere it is large when the height is over 2340
        /// or the height/width ratio, rounded to 2 places, is above 1.78. For example, 1080x1920
        /// gives 1.78 and is not large, while 1080x2400 is large.
        /// </summary>
        public bool IsLargeDevice
        {
            get
            {
                var display = DeviceDisplay.MainDisplayInfo;

                if (Device.RuntimePlatform == Device.iOS)
                {
                    // Cross Platform display.Height is the Screen Height, maps to iPhone12 Pro Max height, iphone12 pro and iphone7+ are smaller
                    return display.Height > 1920;
                }
                else
                {
                    var width = display.Width;
                    var height = display.Height;
                    var ratio = System.Math.Round((height / width), 2);

                    return height > 2340 || ratio > System.Math.Round((double)16 / 9, 2);
                }
            }
        }

        /// <summary>
        /// This persists across calls, so an upper-case TemplateType with no matching case returns
        /// the template chosen by the previous call, or null on the first call.
        /// </summary>
        private DataTemplate DataTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // The item must be a CarouselPageData; any other type throws InvalidCastException at
            // this cast.
            var templateType = ((CarouselPageData)item).TemplateType;

            if (!IsLargeDevice)
            {
                // The EndsWith guard stops the suffix from being added again when the same item is
                // templated more than once. A null Image passes the guard and becomes "_small".
                if(((CarouselPageData)item).PageNumber != 2 && ((CarouselPageData)item).Image?.EndsWith("_small") != true)
                {
                    ((CarouselPageData)item).Image += "_small";
                }

                switch (templateType)
                {
                    case "STANDARD":
                        DataTemplate = StandardTemplate;
                        break;
                    case "VALID":
                        DataTemplate = ValidTemplate;
                        break;
                    case "INVALID":
                        DataTemplate = InvalidTemplate;
                        break;
                }
            }
            else
            {

                switch (templateType)
                {
                    case "STANDARD":
                        DataTemplate = StandardLargeTemplate;
                        break;
                    case "VALID":
                        DataTemplate = ValidLargeTemplate;
                        break;
                    case "INVALID":
                        DataTemplate = InvalidLargeTemplate;
                        break;
                }
            }

            // The item's TemplateType is compared with its own upper-case form, so a TemplateType
            // that is not already upper case gives null instead of a template.
            return ((CarouselPageData)item).TemplateType.ToUpper().Equals(templateType) ? DataTemplate : null;
        }
    }
}
