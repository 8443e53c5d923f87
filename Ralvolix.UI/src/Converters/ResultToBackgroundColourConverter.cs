/*
 * Chooses a background colour for a result from a multi-binding of an ApplicationResultModel and
 * the current UserData. Clinicians and admins see the neutral DarkishBlue10 unless the matching
 * test type is explicitly unblinded; otherwise the colour follows CalprotectinStatus.
 */
using System;
using System.Globalization;
using Ralvolix.Core;
using Ralvolix.Core.Models;
using Xamarin.Forms;

namespace Ralvolix.UI.Converters
{
    public class ResultToBackgroundColourConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            object value = values[0];
            // Wrong or missing inputs get the neutral colour instead of throwing.
            if (!(value is ApplicationResultModel resultModel) || !(values[1] is UserData userData))
            {
                return AppColours.DarkishBlue10;
            }
            // Any other user type goes straight to the status switch, with no test type lookup.
            if (userData.UserType == UserType.Clinician || userData.UserType == UserType.Admin)
            {
                // Find returns null when no test type matches the result's name or product id, and
                // the neutral background is then used.
                if (userData.TestTypes.Find(x => x.ProductId == resultModel.TestName || x.Name == resultModel.TestName)?.ResultBlinded != false)
                {
                    // Also taken when ResultBlinded is true; only an explicit false reaches the
                    // status switch.
                    return AppColours.DarkishBlue10;
                }
            }
            switch (resultModel.CalprotectinStatus)
            {
                case CalprotectinStatus.High:
                    return AppColours.LightPeach10;
                case CalprotectinStatus.Moderate:
                    return AppColours.Peach10;
                case CalprotectinStatus.Normal:
                    return AppColours.GreenishTeal10;
                case CalprotectinStatus.Invalid:
                    return AppColours.DarkGrey10;
                // Any status beyond the four listed uses the neutral colour.
                default:
                    return AppColours.DarkishBlue10;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
