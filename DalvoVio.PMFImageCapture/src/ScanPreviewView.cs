/*
 * Holds the scanner preview state as bindable properties, so that a renderer or XAML layout can
 * follow progress, the result for the current frame and the scanner state. ImageCapture writes
 * State, CurrentFrame and Progress through the renderer's view. All five properties bind two-way
 * by default, so a bound view model also receives changes made in the view. CurrentFrame starts as
 * EResultPMF.NotFound, and the other properties start at their type's default value.
 */
using DalvoVio.Imaging.Enums;
using JalmeTix.Imaging.PointModel;
using Xamarin.Forms;

namespace DalvoVio.PMFImageCapture
{
	[MvvmCross.Preserve(AllMembers = true)]
	public class ScanPreviewView : ContentView
	{
		public static readonly BindableProperty FlashSwitchStateProperty = BindableProperty.Create(
			nameof(FlashSwitchState), typeof(bool), typeof(ScanPreviewView), default(bool), BindingMode.TwoWay);

		public static readonly BindableProperty FlashSwitchEnabledProperty = BindableProperty.Create(
			nameof(FlashSwitchEnabled), typeof(bool), typeof(ScanPreviewView), default(bool), BindingMode.TwoWay);

		public static readonly BindableProperty StateProperty = BindableProperty.Create(nameof(State),
			typeof(ScannerState), typeof(ScanPreviewView), default(ScannerState), BindingMode.TwoWay);

		public static readonly BindableProperty CurrentFrameProperty = BindableProperty.Create(
			nameof(CurrentFrame), typeof(EResultPMF), typeof(ScanPreviewView), EResultPMF.NotFound, BindingMode.TwoWay);

		public static readonly BindableProperty ProgressProperty = BindableProperty.Create(nameof(Progress),
			typeof(double), typeof(ScanPreviewView), default(double), BindingMode.TwoWay);

		public ScannerState State
		{
			get => (ScannerState) GetValue(StateProperty);
			set => SetValue(StateProperty, value);
		}

		public EResultPMF CurrentFrame
		{
			get => (EResultPMF) GetValue(CurrentFrameProperty);
			set => SetValue(CurrentFrameProperty, value);
		}

		public double Progress
		{
			get => (double) GetValue(ProgressProperty);
			set => SetValue(ProgressProperty, value);
		}

		/// <summary>
		/// Unlike State, CurrentFrame and Progress, the two flash setters call OnPropertyChanged
		/// themselves after SetValue.
		/// </summary>
		public bool FlashSwitchState
		{
			get => (bool) GetValue(FlashSwitchStateProperty);
			set
			{
				SetValue(FlashSwitchStateProperty, value);
				OnPropertyChanged(nameof(FlashSwitchState));
			}
		}

		public bool FlashSwitchEnabled
		{
			get => (bool) GetValue(FlashSwitchEnabledProperty);
			set
			{
				SetValue(FlashSwitchEnabledProperty, value);
				OnPropertyChanged(nameof(FlashSwitchEnabled));
			}
		}
	}
}
