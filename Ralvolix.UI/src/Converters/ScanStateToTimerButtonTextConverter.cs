/*
 * Turns a ScanState into the localized label for the timer button. The text comes from the
 * MvvmCross text provider under the "TimerViewModel" type with an empty namespace. Default maps to
 * StartButton, and the other listed states map to ContinueButton.
 */
using System;
using System.Globalization;
using Ralvolix.Core.Models;
using MvvmCross;
using MvvmCross.Localization;
using Xamarin.Forms;

namespace Ralvolix.UI.Converters
{
	public class ScanStateToTimerButtonTextConverter : IValueConverter
	{
		private static IMvxTextProvider _textProvider;
		/// <summary>
		/// The provider is static, so one lazily resolved instance is shared by every converter
		/// instance.
		/// </summary>
		private static IMvxTextProvider TextProvider =>
			_textProvider ?? (_textProvider =
			Mvx.IoCProvider.Resolve<IMvxTextProvider>());

		public object Convert(object value, Type targetType,
			object parameter, CultureInfo culture)
		{
			// Only a null value gives null. A non-ScanState value, or a state with no case here
			// such as Complete, reaches the empty string at the end.
			if (string.IsNullOrEmpty(value?.ToString())) return null;
			if (value is ScanState)
			{
				switch((ScanState)value)
				{
					// The start label appears only before any scan has begun; every running,
					// paused or analysing state offers continue instead.
					case ScanState.Default:
					return TextProvider.GetText(
						string.Empty,
						"TimerViewModel",
						"StartButton");
					case ScanState.ConfigurationScanning:
					return TextProvider.GetText(
						string.Empty,
						"TimerViewModel",
						"ContinueButton");
					case ScanState.TestScanning:
					return TextProvider.GetText(
						string.Empty,
						"TimerViewModel",
						"ContinueButton");
					case ScanState.WindowOfOpportunity:
					return TextProvider.GetText(
						string.Empty,
						"TimerViewModel",
						"ContinueButton");
					case ScanState.Paused:
					return TextProvider.GetText(
						string.Empty,
						"TimerViewModel",
						"ContinueButton");
					case ScanState.Analysing:
					return TextProvider.GetText(
						string.Empty,
						"TimerViewModel",
						"ContinueButton");
				}
			}
			return string.Empty;
		}

		public object ConvertBack(object value, Type targetType,
			object parameter, CultureInfo culture) => throw new
			NotImplementedException();
	}
}
