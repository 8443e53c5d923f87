/*
 * Picks a text colour for a result from a multi-binding of an ApplicationResultModel and the
 * current UserData. Clinicians and admins get AppColours.Blinded unless the result's test type is
 * explicitly unblinded. Other users, and unblinded results, get a colour for CalprotectinStatus.
 */
using System;
using System.Globalization;
using Ralvolix.Core;
using Ralvolix.Core.Models;
using Xamarin.Forms;

namespace Ralvolix.UI.Converters
{
    public class ResultToTextColourConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            object value = values[0];
            // Check if we're receiving the expected result model
            if (!(value is ApplicationResultModel resultModel) || !(values[1] is UserData userData))
            {
                // Missing or mistyped inputs give DarkishBlue, a different constant from the one
                // used for blinding.
                return AppColours.DarkishBlue;
            }
            if (userData.UserType == UserType.Clinician || userData.UserType == UserType.Admin)
            {
                // Find returns null when no test type matches the result's name or product id, and
                // the result is then treated as blinded.
                if (userData.TestTypes.Find(x => x.ProductId == resultModel.TestName || x.Name == resultModel.TestName)?.ResultBlinded != false)
                {
                    // ResultBlinded true also lands here; only an explicit false reaches the
                    // status switch.
                    return AppColours.Blinded;
                }
            }
            switch (resultModel.CalprotectinStatus)
            {
                case CalprotectinStatus.High:
                    return AppColours.BrownishRed;
                case CalprotectinStatus.Moderate:
                    return AppColours.BrownishOrange;
                case CalprotectinStatus.Normal:
                    return AppColours.Spruce;
                case CalprotectinStatus.Invalid:
                    return AppColours.BlueGrey;
                default:
                    // Statuses beyond the four listed share the DarkishBlue fallback.
                    return AppColours.DarkishBlue;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
