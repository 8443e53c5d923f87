/*
 * Computes the percentage of elapsed time in the current timed phase of a scan, from a remaining
 * TimeSpan (values[0]) and a ScanModel (values[1]). Both scanning states measure against
 * TimerConfiguration.TimerLength. WindowOfOpportunity measures against
 * TimerConfiguration.WindowOfOpportunity. Any other state, or input of the wrong type, gives 0.0.
 * The logger is fetched from the MvvmCross IoC container the first time it is used.
 */
using System;
using System.Globalization;
using Ralvolix.Core.Models;
using Microsoft.Extensions.Logging;
using MvvmCross;
using Xamarin.Forms;

namespace Ralvolix.UI.Converters
{
    public class ScanModelToProgressConverter : IMultiValueConverter
    {
        private ILogger<ScanModelToProgressConverter> _log;
        /// <summary>
        /// Resolved lazily and then cached per instance, so the container must have the logger
        /// registered before the first conversion.
        /// </summary>
        private ILogger<ScanModelToProgressConverter> Log => _log ?? (_log =
            Mvx.IoCProvider.Resolve<ILogger<ScanModelToProgressConverter>>());

        public object Convert(object[] values, Type targetType,
            object parameter, CultureInfo culture)
        {
            // Both raw values are logged before the type checks, so wrong inputs still appear in
            // the debug log.
            Log.LogDebug("{TimeRemaining}\n{@ScanModel}", values[0], values[1]);
            if (!(values[0] is TimeSpan timeRemaining)) return 0.0;
            if (!(values[1] is ScanModel scanModel)) return 0.0;

            switch (scanModel.ScanState)
            {
                case ScanState.ConfigurationScanning:
                    {
                        // Example: a TimerLength of 10 minutes with 4 minutes remaining gives 6
                        // minutes elapsed, which returns 60. A remaining time longer than the
                        // length gives a negative result, and a negative remaining time gives more
                        // than 100.
                        var scanLength = scanModel.TimerConfiguration.TimerLength;
                        var progress = scanLength - timeRemaining;
                        return (progress.TotalMilliseconds /
                            scanLength.TotalMilliseconds) * 100;
                    }
                case ScanState.TestScanning:
                    {
                        var scanLength = scanModel.TimerConfiguration.TimerLength;
                        var progress = scanLength - timeRemaining;
                        return (progress.TotalMilliseconds /
                            scanLength.TotalMilliseconds) * 100;
                    }
                case ScanState.WindowOfOpportunity:
                    {
                        // The same formula is used against the window length; a zero-length window
                        // gives NaN or infinity from the double division, not an exception.
                        var woo = scanModel.TimerConfiguration.WindowOfOpportunity;
                        var progress = woo - timeRemaining;
                        return (progress.TotalMilliseconds /
                            woo.TotalMilliseconds) * 100;
                    }
                default:
                    return 0.0;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes,
            object parameter, CultureInfo culture) => throw new
            NotImplementedException();
    }
}
