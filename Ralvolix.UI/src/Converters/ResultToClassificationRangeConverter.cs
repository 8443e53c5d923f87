/*
 * Formats the value range that a result's status falls in, as "lower-upper unit" text.
 */
using System;
using System.Globalization;
using Ralvolix.Core.Models;
using Xamarin.Forms;

namespace Ralvolix.UI.Converters  
{
    public class ResultToClassificationRangeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is ApplicationResultModel resultModel)
            {
                // High spans HighThreshold to the batch's UpperLimit, Moderate spans
                // ModerateThreshold to HighThreshold, and Normal spans the batch's LowerLimit to
                // ModerateThreshold. For example, a High result with HighThreshold 200, UpperLimit
                // 1800 and unit ug/g reads "200-1800 ug/g".
                var highRange = "{0}-{1} {2}";
                // All three argument arrays are built before the switch, so PatientParameters and
                // Batch must be non-null even for statuses that return empty text.
                var deep = new object[] { resultModel.PatientParameters.HighThreshold, resultModel.Batch.UpperLimit, resultModel.Batch.Unit };
                var mid = new object[] { resultModel.PatientParameters.ModerateThreshold, resultModel.PatientParameters.HighThreshold, resultModel.Batch.Unit };
                var low = new object[] { resultModel.Batch.LowerLimit, resultModel.PatientParameters.ModerateThreshold, resultModel.Batch.Unit };
                switch (resultModel.CalprotectinStatus)
                {
                    case CalprotectinStatus.High:
                        return string.Format(highRange, deep);
                    case CalprotectinStatus.Moderate:
                        return string.Format(highRange, mid);
                    case CalprotectinStatus.Normal:
                        return string.Format(highRange, low);
                    default:
                        return string.Empty;
                }
            }
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
