/*
 * Returns whether a result's value may be shown, from a multi-binding of an ApplicationResultModel
 * and the current UserData; missing inputs give false.
 */
using System;
using System.Globalization;
using Ralvolix.Core.Models;
using Xamarin.Forms;

namespace Ralvolix.UI.Converters
{
    public class ResultToResultBlindedConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            object value = values[0];
            if (!(value is ApplicationResultModel resultModel) || !(values[1] is UserData userData))
            {
                return false;
            }
            // Users other than clinicians and admins always get true, with no test type lookup.
            if (userData.UserType != UserType.Clinician && userData.UserType != UserType.Admin)
            {
                return true;
            }
            // Returns null when no test type matches; the result is then not shown.
            var testType = userData.TestTypes.Find(x => x.Name == resultModel.TestName || x.ProductId == resultModel.TestName);
            if (testType == null)
            {
                return false;
            }
            var resultBlinded = testType.ResultBlinded;
            var showResult = testType.ShowResult;
            // A clinician or admin gets true only when the matched test type is unblinded and has
            // ShowResult set; either flag alone is not enough.
            return !resultBlinded && showResult;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
