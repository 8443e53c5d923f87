/*
 * Implements IHapticFeedback by mapping four feedback kinds to Android FeedbackConstants values
 * and asking the current top activity's window decor view to perform them. If the activity, window
 * or view is missing, the call does nothing. Any exception is logged as a warning and not
 * rethrown.
 */
using System;
using Android.OS;
using Android.Views;
using Ralvolix.Core.Interfaces;
using Microsoft.Extensions.Logging;
using MvvmCross.Platforms.Android;

namespace Ralvolix.Droid.Services {
	public class HapticFeedbackService : IHapticFeedback {
		private readonly ILogger<HapticFeedbackService> _logger;
		private readonly IMvxAndroidCurrentTopActivity _topActivity;

		public HapticFeedbackService(
			ILogger<HapticFeedbackService> logger,
			IMvxAndroidCurrentTopActivity topActivity) {
			_logger = logger;
			_topActivity = topActivity;
		}

		public void Success() {
			PerformHaptic(FeedbackConstants.Confirm);
		}

		public void Error() {
			PerformHaptic(FeedbackConstants.Reject);
		}
		public void Click() {
			PerformHaptic(FeedbackConstants.ContextClick);
		}
		public void LongPress() {
			PerformHaptic(FeedbackConstants.LongPress);
		}

		private void PerformHaptic(FeedbackConstants type) {
			try {
				// Each null-conditional step stops the chain quietly, so no feedback happens while
				// no activity is tracked.
				_topActivity?.Activity?.Window?.DecorView?.PerformHapticFeedback(type);
			}
			catch (Exception ex) {
				_logger.LogWarning(ex, "Error performing haptic feedback");
			}
		}
	}
}
