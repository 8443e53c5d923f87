using Ralvolix.Core.Models;
using System;
using Xamarin.Forms;

namespace Ralvolix.Core.ViewModels.Timer
{
    /// <summary>
    /// Settings for one timed step: translation keys, durations, colours and callbacks the timer
    /// screen uses.
    /// </summary>
    public class TimerParameter
    {
        // Is Patient User authorised to skip the timer
        public bool PatientUserCanSkip { get; set; }

        // Flag, if it is the last item of the whole process
        public bool LastItem { get; set; }

        // Title translation key
        public string TitleKey { get; set; }

        // Step translation key
        public string StepKey { get; set; }

        // Content translation key
        public string ContentKey { get; set; }

        // Skip button translation key
        public string SkipButtonKey { get; set; }

        // Skip overlay title translation key
        public string SkipTitleKey { get; set; }

        // Skip overlay message translation key
        public string SkipMessageKey { get; set; }

        // Start button translation key
        public string StartButtonKey { get; set; }

        // Continue button translation key
        public string ContinueButtonKey { get; set; }

        // Complete span of the timer
        public TimeSpan TotalLength { get; set; }

        // Span of warning to run out
        public TimeSpan WarningSpan { get; set; }

        // Can proceed after that time 
        public TimeSpan CanProceed { get; set; }

        // Color if can proceed to the next action
        public Color CanProceedColor { get; set; }

        // Color if can't proceed to the next action
        public Color CanNotProceedColor { get; set; }

        // Flow step to proceed after
        public int FlowIndex { get; set; }

        // Current StageConfig
        public StageConfig StageConfig { get; set; }

        // Action to perform when user can and want to continue. bool = true if user has skipped the timer; EndDateTime can be null in this case
        public Action<DateTime?, bool> ProceedAction { get; set; }

        // Action to perform when the timer has been started
        public Action<DateTime> TimerStartedAction { get; set; }

        // Known end time of the timer
        public DateTime? EndDateTime { get; set; }
    }
}
