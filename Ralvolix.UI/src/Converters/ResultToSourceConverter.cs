/*
 * Maps a result's ResultSource to the matching ResultSources constant for display.
 */
using System;
using System.Globalization;
using Ralvolix.Core.Constants;
using Ralvolix.Core.Models;
using Xamarin.Forms;

namespace Ralvolix.UI.Converters
{
    public class ResultToSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Check if we're receiving the expected result model
            if (value is ApplicationResultModel resultModel)
            {
                // Only Clinical maps to the clinical constant; Self and any unlisted source both
                // give the Self constant.
                switch (resultModel.ResultSource)
                {
                    case ResultSource.Self:
                        return ResultSources.Self;
                    case ResultSource.Clinical:
                        return ResultSources.Clinical;
                    default:
                        return ResultSources.Self;
                }
            }
            else
            {
                // Any value that is not a result model gives null rather than a source constant.
                return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
