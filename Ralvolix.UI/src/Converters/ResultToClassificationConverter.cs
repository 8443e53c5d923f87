using System;
using System.Globalization;
using Ralvolix.Core.Extensions;
using Ralvolix.Core.Models;
using Xamarin.Forms;

namespace Ralvolix.UI.Converters
{
    public class ResultToClassificationConverter : IMultiValueConverter
    {
        /// <summary>
        /// Returns empty text when bindings are missing, when the result is blinded, or when the
        /// test type does not allow showing it.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            object value = values[0];
            // Check if we're receiving the expected result model
            if (!(value is ApplicationResultModel resultModel) || !(values[1] is UserData userData))
            {
                return string.Empty;
            }
            // Patients always get the classification. The test-type flags below apply only to
            // clinicians and admins.
            if (userData.UserType != UserType.Clinician && userData.UserType != UserType.Admin)
            {
                return resultModel.ToClassification();
            }
            // Returns null when no test type matches; the result is then hidden.
            var testType = userData.TestTypes.Find(x => x.Name == resultModel.TestName || x.ProductId == resultModel.TestName);
            if (testType == null)
            {
                return string.Empty;
            }
            var resultBlinded = testType.ResultBlinded;
            var showResult = testType.ShowResult;
            // Check if the result is supposed to be blinded/hidden from the user
            if (resultBlinded)
            {
                return string.Empty;
            }
            // Check if the result is to be displayed or not, if not return an empty string
            if (showResult)
            {
                return resultModel.ToClassification();
            }
            return string.Empty;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
