/*
 * Picks a calendar icon for a result from a multi-binding of an ApplicationResultModel and the
 * current UserData. Clinicians and admins get the blue icon unless the result's test type is
 * explicitly unblinded. Others, and unblinded results, get a red, amber, green or grey icon by
 * CalprotectinStatus. Every call creates a new ImageSourceConverter and ImageSource from a
 * resource name.
 */
using System;
using System.Globalization;
using Ralvolix.Core.Models;
using Xamarin.Forms;

namespace Ralvolix.UI.Converters
{
    public class ResultToCalendarIconConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            object value = values[0];
            // Wrong types, nulls or a missing user falls back to the blue icon.
            if (!(value is ApplicationResultModel resultModel) || !(values[1] is UserData userData))
            {
                return new ImageSourceConverter().ConvertFromInvariantString("calendar_blue");
            }
            // Any other user type goes straight to the status switch.
            if (userData.UserType == UserType.Clinician || userData.UserType == UserType.Admin)
            {
                // Find returns null when no test type matches the result's name or product id, and
                // the neutral icon is then shown.
                if (userData.TestTypes.Find(x => x.ProductId == resultModel.TestName || x.Name == resultModel.TestName)?.ResultBlinded != false)
                {                    
                    // ResultBlinded true also lands here; only an explicit false reaches the
                    // switch.
                    return new ImageSourceConverter().ConvertFromInvariantString("calendar_blue");
                }
            }
            switch (resultModel.CalprotectinStatus)
            {
                case CalprotectinStatus.High:
                    return new ImageSourceConverter().ConvertFromInvariantString("calendar_red");
                case CalprotectinStatus.Moderate:
                    return new ImageSourceConverter().ConvertFromInvariantString("calendar_amber");
                case CalprotectinStatus.Normal:
                    return new ImageSourceConverter().ConvertFromInvariantString("calendar_green");
                case CalprotectinStatus.Invalid:
                    return new ImageSourceConverter().ConvertFromInvariantString("calendar_grey");
                // Statuses other than the four listed reuse the blue icon.
                default:
                    return new ImageSourceConverter().ConvertFromInvariantString("calendar_blue");
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
