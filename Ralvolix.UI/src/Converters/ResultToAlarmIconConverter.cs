/*
 * Picks a clock icon for a result from a multi-binding whose first value is an
 * ApplicationResultModel and whose second is the current UserData. Clinicians and admins get the
 * neutral blue icon unless the result's test type is explicitly unblinded. Other users, and
 * unblinded results, get an icon colored by CalprotectinStatus. Every call builds a new
 * ImageSource from a resource name through ImageSourceConverter.
 */
using System;
using System.Globalization;
using Ralvolix.Core.Models;
using Xamarin.Forms;

namespace Ralvolix.UI.Converters
{
    public class ResultToAlarmIconConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            object value = values[0];
            // Either value missing or of another type gives the neutral blue icon.
            if (!(value is ApplicationResultModel resultModel) || !(values[1] is UserData userData))
            {
                return new ImageSourceConverter().ConvertFromInvariantString("clock_icon_blue");
            }
            // Other user types skip the blinding lookup and always see the status color.
            if (userData.UserType == UserType.Clinician || userData.UserType == UserType.Admin)
            {
                // Find returns null when no test type matches the result's name or product id, and
                // the neutral icon is then shown.
                if (userData.TestTypes.Find(x => x.ProductId == resultModel.TestName || x.Name == resultModel.TestName)?.ResultBlinded != false)
                {
                    // A test type with ResultBlinded true also lands here, since only an explicit
                    // false passes the != false check.
                    return new ImageSourceConverter().ConvertFromInvariantString("clock_icon_blue");
                }
            }
            switch (resultModel.CalprotectinStatus)
            {
                case CalprotectinStatus.High:
                    return new ImageSourceConverter().ConvertFromInvariantString("clock_icon_red");
                case CalprotectinStatus.Moderate:
                    return new ImageSourceConverter().ConvertFromInvariantString("clock_icon_amber");
                case CalprotectinStatus.Normal:
                    return new ImageSourceConverter().ConvertFromInvariantString("clock_icon_green");
                case CalprotectinStatus.Invalid:
                    return new ImageSourceConverter().ConvertFromInvariantString("clock_icon_grey");
                // Statuses other than the four listed fall back to the same blue icon.
                default:
                    return new ImageSourceConverter().ConvertFromInvariantString("clock_icon_blue");
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
