/*
 * Maps a result to a category constant from ResultCategories, given a multi-binding of an
 * ApplicationResultModel and the current UserData. Missing inputs yield Invalid. Clinicians and
 * admins get TestDone while the result's test type is not explicitly unblinded. Otherwise the
 * category follows CalprotectinStatus.
 */
using System;
using System.Globalization;
using Ralvolix.Core.Constants;
using Ralvolix.Core.Models;
using Xamarin.CommunityToolkit.Converters;
using Xamarin.Forms;

namespace Ralvolix.UI.Converters
{
    /// <summary>
    /// Result to category converter.
    ///
    /// Converts a <see cref="ApplicationResultModel"/> to it's associated category
    /// </summary>
    public class ResultToCategoryConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            object value = values[0];
            // values[1] is only read when values[0] is a result model, because the || stops at the
            // first failed check.
            if (!(value is ApplicationResultModel resultModel) || !(values[1] is UserData userData))
            {
                return Core.Constants.ResultCategories.Invalid;
            }
            // Users of any other type see the status category directly, with no test type lookup.
            if (userData.UserType == UserType.Clinician || userData.UserType == UserType.Admin)
            {
                // Blinded results for clinicians and admins map to TestDone, which hides the
                // status. No matching test type is treated as blinded.
                if (userData.TestTypes.Find(x => x.ProductId == resultModel.TestName || x.Name == resultModel.TestName)?.ResultBlinded != false)
                {
                    // ResultBlinded true lands here as well; only an explicit false reaches the
                    // switch below.
                    return Core.Constants.ResultCategories.TestDone;
                }
            }
            switch (resultModel.CalprotectinStatus)
            {
                case CalprotectinStatus.High:
                    return Core.Constants.ResultCategories.High;
                case CalprotectinStatus.Moderate:
                    return Core.Constants.ResultCategories.Moderate;
                case CalprotectinStatus.Normal:
                    return Core.Constants.ResultCategories.Normal;
                // Invalid status and any unlisted status both map to the Invalid category.
                default:
                    return Core.Constants.ResultCategories.Invalid;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
