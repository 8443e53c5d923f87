/*
 * Maps a result's CalprotectinStatus to its classification colour from AppColours, for one-way
 * bindings.
 */
using Ralvolix.Core;
using Ralvolix.Core.Models;

using Xamarin.CommunityToolkit.Converters;
using Xamarin.Forms;

namespace Ralvolix.UI.Converters
{
    /// <summary>
    /// Converts a <see cref="CalprotectinStatus"/> to a color
    /// </summary>
    public class ResultToClassificationColorConverter : BaseConverterOneWay<ApplicationResultModel, Color>
    {
        /// <summary>
        /// Unlike the multi-binding result converters, this ignores user type and blinding, so a
        /// blinded result still gets its status colour; unlisted statuses give Black.
        /// </summary>
        public override Color ConvertFrom(ApplicationResultModel resultModel)
        {
            switch (resultModel.CalprotectinStatus)
            {
                case CalprotectinStatus.High:
                    return AppColours.High;
                case CalprotectinStatus.Normal:
                    return AppColours.Normal;
                case CalprotectinStatus.Moderate:
                    return AppColours.Moderate;
                case CalprotectinStatus.Invalid:
                    return AppColours.Invalid;
                default:
                    return AppColours.Black;
            }
        }
    }
}
