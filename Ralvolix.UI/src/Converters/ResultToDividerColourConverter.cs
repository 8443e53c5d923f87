/*
 * Picks a divider colour for a result from a multi-binding of an ApplicationResultModel and the
 * current UserData. Clinicians and admins see the neutral DarkishBlue40 unless the result's test
 * type is explicitly unblinded; everyone else sees the status colour.
 */
using System;
using System.Globalization;
using Ralvolix.Core;
using Ralvolix.Core.Models;
using Xamarin.Forms;

namespace Ralvolix.UI.Converters
{
    public class ResultToDividerColourConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            object value = values[0];
            // Missing or mistyped inputs give the neutral colour instead of throwing.
            if (!(value is ApplicationResultModel resultModel) || !(values[1] is UserData userData))
            {
                return AppColours.DarkishBlue40;
            }
            if (userData.UserType == UserType.Clinician || userData.UserType == UserType.Admin)
            {
                // Find returns null when no test type matches the result's name or product id, and
                // such a result is then treated as blinded.
                if (userData.TestTypes.Find(x => x.ProductId == resultModel.TestName || x.Name == resultModel.TestName)?.ResultBlinded != false)
                {
                    // ResultBlinded true also lands here; only an explicit false reaches the
                    // switch.
                    return AppColours.DarkishBlue40;
                }
            }
            switch (resultModel.CalprotectinStatus)
            {
                case CalprotectinStatus.High:
                    return AppColours.BrownishRed40;
                case CalprotectinStatus.Moderate:
                    return AppColours.BrownishOrange40;
                case CalprotectinStatus.Normal:
                    return AppColours.Spruce40;
                // Invalid has no case here, so it falls to the neutral colour along with any other
                // unlisted status.
                default:
                    return AppColours.DarkishBlue40;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
