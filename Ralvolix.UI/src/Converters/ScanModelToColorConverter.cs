/*
 * Maps a scan state to one of two fixed colours for the timer display. It returns Color.Default
 * when either bound value is null. It throws ArgumentException when values[0] is not a ScanState
 * or values[1] is not a TimeSpan.
 */
using System;
using System.Globalization;
using Ralvolix.Core.Models;
using Xamarin.Forms;

namespace Ralvolix.UI.Converters
{
	public class ScanModelToColorConverter : IMultiValueConverter
	{
		public object Convert(object[] values, Type targetType,
			object parameter, CultureInfo culture)
		{
			// The null check runs before the type checks, so a binding that is not yet set gives
			// the default colour instead of an exception.
			if ((values[0] == null) || (values[1] == null))
			{
				return Color.Default;
			}

			ScanState scanState;
			if (values[0] is ScanState) scanState = (ScanState)values[0];
			else throw new ArgumentException(
				"Values[0] is not of type ScanState",
				"values");

			TimeSpan timeRemaining;
			if (values[1] is TimeSpan) timeRemaining = (TimeSpan)values[1];
			else throw new ArgumentException(
				"Values[1] is not of type TimeSpan",
				"values");

			// TestScanning, WindowOfOpportunity and Paused share #9f261d; ConfigurationScanning,
			// Analysing, Complete and any unlisted state share #024c97.
			switch(scanState)
			{
				case ScanState.ConfigurationScanning:
					return Color.FromHex("#024c97");
				case ScanState.TestScanning:
					return Color.FromHex("#9f261d");
				case ScanState.WindowOfOpportunity:
					return Color.FromHex("#9f261d");
				case ScanState.Paused:
					return Color.FromHex("#9f261d");
				case ScanState.Analysing:
					return Color.FromHex("#024c97");
				case ScanState.Complete:
					return Color.FromHex("#024c97");
				default:
					return Color.FromHex("#024c97");
			}
		}

		public object[] ConvertBack(object value, Type[] targetTypes,
			object parameter, CultureInfo culture) => throw new
			NotImplementedException();
	}
}
