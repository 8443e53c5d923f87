/*
 * Drives a countdown step of a test flow. The first Continue starts a countdown of
 * Parameter.TotalLength, and a later Continue hands the planned end time to ProceedAction. A 100
 * ms System.Timers.Timer recomputes TimeRemaining from EndDateTime. The TimeRemaining setter
 * clamps at zero, stops the timer and re-raises Warning, Complete, CanContinue and TimespanLabel.
 * Prepare must run first, because these derived values read Parameter; if it carries an
 * EndDateTime, the countdown resumes from that time. Notifications are scheduled when the
 * countdown starts and cancelled on continue, skip, abort or back.
 */
using System;
using System.Threading.Tasks;
using System.Timers;
using Ralvolix.Core.Extensions;
using Ralvolix.Core.Interfaces;
using Ralvolix.Core.Models;
using Ralvolix.Core.Services;
using Ralvolix.Core.ViewModels.Base;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Xamarin.Essentials.Interfaces;

namespace Ralvolix.Core.ViewModels.Timer
{
    public class TimerViewModel : BaseNavigationViewModel<TimerParameter>
    {
        private readonly IMainThread _mainThread;
        private readonly IRestoreFlowService _restoreFlowService;
        private readonly ISessionService _sessionService;
        private readonly INotificationService _notificationService;
        /// <summary>
        /// Ticks every 100 ms, raising Elapsed on a thread-pool thread, where TimerOnElapsed
        /// updates TimeRemaining.
        /// </summary>
        private readonly System.Timers.Timer _timer;

        /// <summary>
        /// Held true for 100 ms after each Continue or Skip press.
        /// </summary>
        private bool _buttonIsLocked;
        private TimeSpan _timeRemaining;
        private DateTime _endDateTime;
        /// <summary>
        /// Planned end handed to ProceedAction and used for the warning notification. It is set
        /// alongside EndDateTime when the countdown starts or resumes, but unlike EndDateTime it is
        /// not moved to now on the final Continue.
        /// </summary>
        private DateTime _timerEndDateTimeParam;
        private TimerParameter _parameter;
        private bool _timerStarted;
        private bool _skipped;
        private StageConfig _config;
        private MvxInteraction<Action<bool>> _abortInteraction = new MvxInteraction<Action<bool>>();
        private MvxInteraction<Action<bool>> _skipInteraction = new MvxInteraction<Action<bool>>();
        public MvxCommand NotificationScheduleCommand { get; }
        public MvxCommand NotificationCancelCommand { get; }
        public TimerViewModel(
            ILoggerFactory logFactory,
            IMvxNavigationService navigationService,
            IMainThread mainThread,
            ISessionService sessionService,
            INotificationService notificationService,
            IRestoreFlowService restoreFlowService
        ) : base(logFactory, navigationService)
        {
            _timer = new System.Timers.Timer(100)
            {
            };
            _timer.Elapsed += TimerOnElapsed;
            _mainThread = mainThread;
            _restoreFlowService = restoreFlowService;
            _sessionService = sessionService;
            _notificationService = notificationService;
            NotificationScheduleCommand = new MvxCommand(NotificationScheduleAction);
            NotificationCancelCommand = new MvxCommand(NotificationCancelAction);

            // Only a confirmed answer tears down; declining leaves the countdown and notifications
            // running.
            AbortCommand = new MvxCommand(() =>
            {
                Log.LogInformation("Abort button pressed");
                _mainThread.BeginInvokeOnMainThread(() =>
                {
                    _abortInteraction.Raise(ok =>
                    {
                        if (!ok) return;
                        _timer.Close();
                        NotificationCancelCommand.Execute();
                        _restoreFlowService.TerminateTestFlow();
                    });
                });
            });

            // One command both starts and finishes the step: the first press (not started, not
            // skipped) starts the countdown, and any later press proceeds.
            ContinueCommand = new MvxCommand(async () =>
            {
                ButtonIsLocked = true;
                if (TimerStarted || Skipped)
                {
                    // Moving EndDateTime to now makes the next tick compute a negative remaining
                    // time, which the setter clamps to zero while stopping the timer.
                    EndDateTime = DateTime.UtcNow;
                    NotificationCancelCommand.Execute();
                    Parameter.ProceedAction?.Invoke(TimerEndDateTimeParam, Skipped);
                }
                else
                {
                    TimerStarted = true;
                    // Example: starting at time T with a 15-minute TotalLength sets both end times
                    // to T plus 15 minutes, and TimerStartedAction receives EndDateTime.
                    TimerEndDateTimeParam = DateTime.UtcNow + Parameter.TotalLength;
                    EndDateTime = DateTime.UtcNow + Parameter.TotalLength;
                    Parameter.TimerStartedAction.Invoke(EndDateTime);
                    // Notifications are scheduled only after TimerEndDateTimeParam is set, because
                    // the warning notification is timed from it.
                    _timer.Start();
                    NotificationScheduleCommand.Execute();
                }

                await Task.Delay(100);
                ButtonIsLocked = false;
            });

            SkipCommand = new MvxCommand(async () =>
            {
                ButtonIsLocked = true;
                Log.LogInformation("Skip button pressed");
                // ButtonIsLocked is released after 100 ms even if the skip prompt is still open,
                // since the prompt is only posted to the main thread and not awaited.
                _mainThread.BeginInvokeOnMainThread(() =>
                {
                    _skipInteraction.Raise(ok =>
                    {
                        if (!ok) return;
                        _timer.Close();
                        NotificationCancelCommand.Execute();
                        // Skipped is set before ProceedAction so the callback receives true, and
                        // TimeRemaining is zeroed for the display.
                        Skipped = true;
                        TimeRemaining = TimeSpan.Zero;
                        Parameter.ProceedAction?.Invoke(TimerEndDateTimeParam, Skipped);
                    });
                });

                await Task.Delay(100);
                ButtonIsLocked = false;
            });

            // Unlike Abort, this steps the restore flow back one step instead of terminating it.
            BackCommand = new MvxCommand(() =>
            {
                _timer.Close();
                NotificationCancelCommand.Execute();
                _restoreFlowService.PreviousTestFlow();
                NavigationService.Close(this);
            });
        }

        public IMvxCommand AbortCommand { get; }
        public IMvxCommand ContinueCommand { get; }
        public IMvxCommand SkipCommand { get; }
        public IMvxCommand BackCommand { get; }

        public IMvxInteraction<Action<bool>> AbortInteraction => _abortInteraction;
        public IMvxInteraction<Action<bool>> SkipInteraction => _skipInteraction;
        public bool ButtonIsLocked
        {
            get => _buttonIsLocked;
            set => SetProperty(ref _buttonIsLocked, value);
        }

        /// <summary>
        /// Any session that is not a patient user counts as clinic.
        /// </summary>
        public bool IsClinicUser => !_sessionService.IsPatientUser();

        /// <summary>
        /// While the proceed threshold is ahead, the label counts down to it, and afterwards to the
        /// end. Example: with TotalLength 15 min and CanProceed 10 min, the threshold lies at 5 min
        /// remaining. At 12 min left the label formats 7 min, and at 3 min left it formats 3 min.
        /// </summary>
        public string TimespanLabel =>
            TimeRemaining > Parameter.TotalLength - Parameter.CanProceed
                ? (TimeRemaining - (Parameter.TotalLength - Parameter.CanProceed)).ToShortestTimeString()
                : TimeRemaining.ToShortestTimeString();

        public TimeSpan TimeRemaining
        {
            get => _timeRemaining;
            set
            {
                var newTimespan = value;
                // A negative value means the end has passed, so the timer is stopped and zero is
                // stored instead.
                if (value < TimeSpan.Zero)
                {
                    _timer.Stop();
                    newTimespan = TimeSpan.Zero;
                }
                // Dependent properties are re-raised only when the stored value changes.
                SetProperty(ref _timeRemaining, newTimespan, () =>
                {
                    RaisePropertyChanged(() => Warning);
                    RaisePropertyChanged(() => Complete);
                    RaisePropertyChanged(() => CanContinue);
                    RaisePropertyChanged(() => TimespanLabel);
                });
            }
        }
        public DateTime EndDateTime
        {
            get => _endDateTime;
            set => SetProperty(ref _endDateTime, value);
        }
        public DateTime TimerEndDateTimeParam
        {
            get => _timerEndDateTimeParam;
            set => SetProperty(ref _timerEndDateTimeParam, value);
        }
        public TimerParameter Parameter
        {
            get => _parameter;
            set => SetProperty(ref _parameter, value);
        }

        public bool TimerStarted
        {
            get => _timerStarted;
            set
            {
                SetProperty(ref _timerStarted, value, () =>
                {
                    RaisePropertyChanged(() => CanContinue);
                });
            }
        }

        public bool Skipped
        {
            get => _skipped;
            set
            {
                SetProperty(ref _skipped, value);
            }
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so this reads (TimerStarted &amp;&amp; Complete) ||
        /// Skipped, and a skip allows continuing regardless of the time left.
        /// </summary>
        public bool CanContinue => TimerStarted && Complete || Skipped;
        /// <summary>
        /// WarningSpan is a remaining-time threshold: with a 2-minute span, Warning turns on when 2
        /// minutes remain.
        /// </summary>
        public bool Warning => TimeRemaining <= Parameter.WarningSpan;
        /// <summary>
        /// CanProceed is how long after the start proceeding is allowed, and zero means only at the
        /// end. Example: TotalLength 15 min with CanProceed 10 min makes Complete true once 5 min
        /// or less remain.
        /// </summary>
        public bool Complete => Parameter.CanProceed == TimeSpan.Zero ? TimeRemaining <= TimeSpan.Zero : 
            TimeRemaining <= Parameter.TotalLength - Parameter.CanProceed;
        public int CurrentFlowIndex { get; private set; }
        public int TotalSteps { get; private set; }
        public StageConfig Config
        {
            get => _config;
            set => SetProperty(ref _config, value);
        }
        /// <summary>
        /// With a saved EndDateTime, the countdown resumes and the first tick fills TimeRemaining.
        /// Without one, TimeRemaining shows the full length until Continue starts the timer.
        /// </summary>
        public override void Prepare(TimerParameter parameter)
        {
            Config = parameter.StageConfig;
            TotalSteps = Config.TotalSteps;
            ButtonIsLocked = false;
            if (parameter.EndDateTime.HasValue)
            {
                TimerStarted = true;
                EndDateTime = parameter.EndDateTime.Value;
                TimerEndDateTimeParam = parameter.EndDateTime.Value;
                _timer.Start();
            }
            else
            {
                TimeRemaining = parameter.TotalLength;
            }

            CurrentFlowIndex = parameter.FlowIndex;

            Parameter = parameter;
        }

        /// <summary>
        /// The timer stops while the view is hidden and restarts when it reappears. Each tick
        /// recomputes from EndDateTime, so time spent hidden is still counted.
        /// </summary>
        public override void ViewDisappeared()
        {
            base.ViewDisappeared();
            if (TimerStarted && !Skipped)
            {
                _timer.Stop();
            }
            
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            if (TimerStarted && !Skipped)
            {
                _timer.Start();
            }
        }
        /// <summary>
        /// Remaining time is derived from the clock rather than decremented per tick, so delayed or
        /// missed ticks cause no drift.
        /// </summary>
        private void TimerOnElapsed(System.Object sender, ElapsedEventArgs e)
        {
            TimeRemaining = EndDateTime - DateTime.UtcNow;
        }

        /// <summary>
        /// Schedules up to three notifications, each only when both its title and message keys are
        /// configured, with the keys resolved through TextSource. The proceed notice fires
        /// CanProceed after now, the warning WarningSpan before the planned end, and the scan-test
        /// notice TotalLength after now.
        /// </summary>
        private void NotificationScheduleAction()
        {
            if (Config.TimerConfiguration.ProceedNotificationTitle != null && Config.TimerConfiguration.ProceedNotificationMessage != null)
            {
                var notificationTitle = TextSource.GetText(Config.TimerConfiguration.ProceedNotificationTitle);  
                var notificationMessage = TextSource.GetText(Config.TimerConfiguration.ProceedNotificationMessage);    
                _notificationService.ScheduleNotification(notificationTitle, notificationMessage, DateTime.UtcNow + Parameter.CanProceed);
            }

            if (Config.TimerConfiguration.WarningNotificationTitle != null && Config.TimerConfiguration.WarningNotificationMessage != null)
            {
                var notificationTitle = TextSource.GetText(Config.TimerConfiguration.WarningNotificationTitle);         
                var notificationMessage = TextSource.GetText(Config.TimerConfiguration.WarningNotificationMessage);         
                _notificationService.ScheduleNotification(notificationTitle, notificationMessage, TimerEndDateTimeParam.Subtract(Parameter.WarningSpan));
            }

            if (Config.TimerConfiguration.ScanTestNotificationTitle != null && Config.TimerConfiguration.ScanTestNotificationMessage != null)
            {
                var notificationTitle = TextSource.GetText(Config.TimerConfiguration.ScanTestNotificationTitle);  
                var notificationMessage = TextSource.GetText(Config.TimerConfiguration.ScanTestNotificationMessage);    
                _notificationService.ScheduleNotification(notificationTitle, notificationMessage, DateTime.UtcNow + Parameter.TotalLength);
            }
        }
        
        /// <summary>
        /// Uses the service's cancel-all call rather than singling out the notifications scheduled
        /// here.
        /// </summary>
        private void NotificationCancelAction()
        {
            _notificationService.CancelAllNotifications();
        }
    }
}
