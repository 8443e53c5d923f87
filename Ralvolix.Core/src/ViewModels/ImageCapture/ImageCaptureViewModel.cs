/*
 * Drives the camera scanning screen. Prepare starts the result handler's reading task for the
 * given result and test type, and ViewAppeared awaits it once. While the scan waits, scanner state
 * and frame changes refresh StatusMessage, and the first read of that message in the
 * waiting-for-confirmation state starts a 90 second countdown that is polled every 500 ms. Abort,
 * Back and countdown expiry each tear down the same shared pieces: flash messaging subscriptions,
 * the timer, the flow service and the result handler. A finished result needs an OK or
 * collection-done analysis and a present, unexpired, matching batch before it is stored and passed
 * to the proceed callback.
 */
using System;
using System.Threading.Tasks;
using System.Timers;
using Ralvolix.Core.Data;
using Ralvolix.Core.Enums;
using Ralvolix.Core.Extensions;
using Ralvolix.Core.Interfaces;
using Ralvolix.Core.Models;
using Ralvolix.Core.ViewModels.Base;
using Ralvolix.Core.ViewModels.ResultError;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using DalvoVio.Imaging.Enums;
using DalvoVio.Imaging.Interfaces;
using DalvoVio.Imaging.Models;
using JalmeTix.Imaging.PointModel;
using Xamarin.Essentials.Interfaces;
using Xamarin.Forms;

namespace Ralvolix.Core.ViewModels.ImageCapture
{
    public class ImageCaptureViewModel : BaseViewModel<ImageCaptureParameter>
    {
        #region fields

        private readonly IMvxNavigationService _navigationService;
        private readonly IRepository<ApplicationResultModel> _resultRepository;
        private readonly ICameraInfo _cameraInfo;
        private readonly IMainThread _mainThread;
        private readonly IRestoreFlowService _restoreFlowService;
        private readonly ILogger<ImageCaptureViewModel> _logger;
        private readonly IResultHandler _resultHandler;
        private readonly ISessionService _sessionService;

        double _analyserProgress;
        EResultPMF _currentFrame;
        ApplicationResultModel _result; 
        ScannerState _scannerState;
        TestType _testType;
        Action<ApplicationResultModel> _proceedAction;
        /// <summary>
        /// Set while InvokeReaderTask awaits the reader task, so a repeated ViewAppeared returns at
        /// once instead of awaiting the same task a second time.
        /// </summary>
        private bool _readerTaskAwaited;

        MvxInteraction<Action<bool>> _abortInteraction = new MvxInteraction<Action<bool>>();
        MvxInteraction<Action> _expiredInteraction = new MvxInteraction<Action>();
        /// <summary>
        /// Ticks every 500 ms once started. Each tick recomputes TimeRemaining from _endDateTime
        /// rather than counting ticks.
        /// </summary>
        private readonly System.Timers.Timer _timer;
        /// <summary>
        /// Makes sure the 90 second deadline is set only on the first read of StatusMessage in the
        /// WaitingForConfirmation state, so later reads keep the same deadline.
        /// </summary>
        private bool _timerStarted;
        /// <summary>
        /// Flash state saved on backgrounding and restored on returning to the foreground.
        /// </summary>
        private bool _backupFlashState;
        private bool _flashState;
        private TimeSpan _timeRemaining;
        /// <summary>
        /// UTC deadline for the scan, fixed when the countdown starts.
        /// </summary>
        private DateTime _endDateTime;
        #endregion

        #region constructor

        public ImageCaptureViewModel(
            ILogger<ImageCaptureViewModel> logger,
            IResultHandler resultHandler,
            IMvxNavigationService navigationService,
            IRepository<ApplicationResultModel> resultRepository,
            ICameraInfo cameraInfo,
            IMainThread mainThread,
            IRestoreFlowService restoreFlowService,
            ISessionService sessionService)
        {
            _logger = logger;
            _resultHandler = resultHandler;
            _navigationService = navigationService;
            _resultRepository = resultRepository;
            _cameraInfo = cameraInfo;
            _mainThread = mainThread;
            _restoreFlowService = restoreFlowService;
            _sessionService = sessionService;

            // The handler is attached here, but the timer does not run until the StatusMessage
            // getter starts it.
            _timer = new System.Timers.Timer(500);
            _timer.Elapsed += TimerOnElapsed;

            // Asks the view for confirmation on the main thread. Teardown happens only when the
            // view answers true, so a declined abort leaves scanning running.
            AbortCommand = new MvxCommand(() =>
            {
                _logger.LogInformation("Abort button pressed");
                _mainThread.BeginInvokeOnMainThread(() =>
                {
                    _abortInteraction.Raise(ok =>
                    {
                        if (ok)
                        {
                            UnsubscribeFlashAction();
                            _timer.Close();
                            _resultHandler.Abort();
                            _restoreFlowService.TerminateTestFlow();
                        }
                    });
                });
            });
            // Unlike Abort, Back tears down without confirmation, steps the flow service back one
            // stage and closes this screen.
            BackCommand = new MvxCommand(() =>
            {
                _logger.LogInformation("Back button pressed");
                UnsubscribeFlashAction();
                _timer.Close();
                _restoreFlowService.PreviousTestFlow();
                _resultHandler.Abort();
                _navigationService.Close(this);
            });
        }

        #endregion

        /// <summary>
        /// Countdown shown to the user, never below zero.
        /// </summary>
        public TimeSpan TimeRemaining
        {
            get => _timeRemaining;
            set
            {
                //handle the case when the timer goes below 0
                if (value < TimeSpan.Zero)
                {
                    // For example, a deadline 0.3 s in the past gives -0.3 s, which is stored as
                    // zero, so the display stops at 0.
                    SetProperty(ref _timeRemaining, TimeSpan.Zero);
                }
                else
                {
                    SetProperty(ref _timeRemaining, value);
                }
            }
        }

        /// <summary>
        /// Runs on the timer's thread. For example, with the deadline set 90 s after start, the
        /// tick at 90.2 s yields a negative span; that span is clamped to zero, which triggers
        /// expiry.
        /// </summary>
        private void TimerOnElapsed(object sender, ElapsedEventArgs e)
        {
            TimeRemaining = _endDateTime - DateTime.UtcNow;

            // Expiry repeats Back's teardown, but the screen closes only after the view
            // acknowledges the expired interaction. Closing the timer here stops further ticks.
            if (TimeRemaining <= TimeSpan.Zero)
            {
                _logger.LogInformation("ScanTimer Expired");
                UnsubscribeFlashAction();
                _timer.Close();
                _restoreFlowService.PreviousTestFlow();
                _resultHandler.Abort();
                _mainThread.BeginInvokeOnMainThread(() =>
                {
                    _expiredInteraction.Raise(() =>
                    {
                        _navigationService.Close(this);
                    });
                });
            }
        }

        #region properties
        public IMvxInteraction<Action<bool>> AbortInteraction => _abortInteraction;
        public IMvxInteraction<Action> ExpiredInteraction => _expiredInteraction;
        /// <summary>
        /// Created in Prepare, so reading starts before the view appears. It is awaited in
        /// InvokeReaderTask.
        /// </summary>
        public MvxNotifyTask<IReaderResult> ReaderTask { get; private set; }
        public IMvxCommand AbortCommand { get; }
        public IMvxCommand BackCommand { get; }
        public EResultPMF CurrentFrame
        {
            get => _currentFrame;
            // A frame change also notifies StatusMessage, whose text depends on the frame in the
            // waiting-for-confirmation state.
            set => SetProperty(ref _currentFrame, value, () => RaisePropertyChanged(() => StatusMessage));
        }
        public Constraint ScanXConstraint { get; set; }
        public Constraint ScanYConstraint { get; set; }
        public Constraint ScanHeightConstraint { get; set; }
        public Constraint ScanWidthConstraint { get; set; }
        public ApplicationResultModel Result { get => _result; set => SetProperty(ref _result, value); }
        public TestType TestType { get => _testType; set => SetProperty(ref _testType, value); }
        public ScannerState ScannerState
        {
            get => _scannerState;
            set => SetProperty(ref _scannerState, value, () => RaisePropertyChanged(() => StatusMessage));
        }

        /// <summary>
        /// Computed from ScannerState and CurrentFrame. The getter also starts the countdown, so
        /// the timer begins when a binding first reads the message after the state becomes
        /// WaitingForConfirmation. Any state not listed yields an empty string.
        /// </summary>
        public string StatusMessage
        {
            get
            {
                switch (ScannerState)
                {
                    case ScannerState.WaitingForConfirmation:
                        if (!_timerStarted)
                        {
                            _timerStarted = true;
                            _endDateTime = DateTime.UtcNow.AddSeconds(90);
                            _timer.Start();
                        }
                        // A frame of no_patch shows the analysing text, and any other frame asks
                        // the user to align.
                        return TextSource.GetText(CurrentFrame == EResultPMF.no_patch ? "AnalysingTest" : "AlignMessage");
                    case ScannerState.Inconclusive:
                        return TextSource.GetText("AnalysingTest");
                    case ScannerState.CloseOn:
                        return TextSource.GetText("CloserMessage");
                    case ScannerState.CloseOff:
                        return TextSource.GetText("FurtherMessage");
                    case ScannerState.NoPatch:
                        return TextSource.GetText("AlignMessage");
                    case ScannerState.OverExposed:
                        return TextSource.GetText("ExposureMessage");
                    case ScannerState.WaitingBaseLine:
                        return TextSource.GetText("BaselineMessage");
                    default:
                        return string.Empty;
                }
            }
        }

        public double AnalyserProgress { get => _analyserProgress; set => SetProperty(ref _analyserProgress, value); }
        public bool FlashState { get => _flashState; set => SetProperty(ref _flashState, value); }

        #endregion

        /// <summary>
        /// Must run before ViewAppeared, which awaits the ReaderTask created here.
        /// </summary>
        public override void Prepare(ImageCaptureParameter parameter)
        {
            Result = parameter.ResultModel;
            TestType = parameter.TestType;
            _proceedAction = parameter.ProceedAction;

            // The subscriptions are made before FlashState is set from the test type. The
            // backgrounded handler saves whatever FlashState holds at that moment.
            SubscribeFlashAction();
            FlashState = parameter.TestType.FlashRequired;

            // Calling GetNewResult here starts the read with the prepared result and test type.
            // The task is wrapped so its completion can be awaited and observed later.
            ReaderTask = MvxNotifyTask.Create(_resultHandler.GetNewResult(Result, TestType));

            // The scan view matches the parent's height, and its width is the camera aspect ratio
            // times that height.
            var aspectRatio = _cameraInfo.AspectRatio;

            // Centres an over-wide preview by shifting it left by half the overflow. For example,
            // ratio 0.75 and a 480 x 800 parent give width 600, gap 120 and X = -60. If the
            // computed width fits within the parent, X stays 0.
            ScanXConstraint = Constraint.RelativeToParent(parent =>
            {
                var parentWidht = parent.Width;
                var ratioHeight = aspectRatio * parent.Height;

                if (ratioHeight <= parentWidht)
                {
                    return 0;
                }

                var gap = ratioHeight - parentWidht;
                var padding = gap / 2;
                return padding * -1;
            });
            ScanYConstraint = Constraint.Constant(0);
            ScanWidthConstraint = Constraint.RelativeToParent((l) => aspectRatio * l.Height);
            ScanHeightConstraint = Constraint.RelativeToParent((l) => l.Height);
        }

        /// <summary>
        /// Declared async void to fit the lifecycle override. The awaited work is guarded against
        /// running twice.
        /// </summary>
        public override async void ViewAppeared()
        {
            base.ViewAppeared();
            await InvokeReaderTask();
        }

        private async Task InvokeReaderTask()
        {
            if (_readerTaskAwaited)
                return;

            _readerTaskAwaited = true;

            IReaderResult result = await ReaderTask.Task;

            // The countdown stops as soon as the reader returns, whatever the outcome.
            _timer.Close();

            if (result is ApplicationResultModel model)
            {
                // Results that are neither OK nor collection-done, or aborted with no analysis, are
                // dropped without saving or navigating.
                if (model.AnalysisModel?.IsAnalysisOk == true || model.AnalysisModel?.IsCollectionDone == true)
                {
                    // Flash messaging handlers are removed before any error navigation or saving.
                    UnsubscribeFlashAction();

                    // A missing batch goes to the Invalid error. A present batch is checked for
                    // expiry first, then for product match. Each failure clears the saved flow
                    // state before navigating to the error screen.
                    if (model.Batch != null)
                    {
                        // Expiry is compared in UTC and skipped for development users, so they can
                        // scan expired batches.
                        if (model.Batch.ExpiryDate < DateTime.UtcNow && _sessionService.IsNotDevelopmentUser())
                        {
                            _restoreFlowService.ClearSavedFlowState();
                            await _navigationService.Navigate<ResultErrorViewModel, BatchEnum>(BatchEnum.Expired);
                            return;
                        }

                        // The batch's product id must equal the test type's name exactly.
                        if (model.Batch.ProductId != TestType.TestName)
                        {
                            _restoreFlowService.ClearSavedFlowState();
                            await _navigationService.Navigate<ResultErrorViewModel, BatchEnum>(BatchEnum.Mismatch);
                            return;
                        }
                    }
                    else
                    {
                        _restoreFlowService.ClearSavedFlowState();
                        await _navigationService.Navigate<ResultErrorViewModel, BatchEnum>(BatchEnum.Invalid);
                        return;
                    }

                    // The result is stored before the proceed callback runs, so the callback
                    // receives an already saved model.
                    await _resultRepository.InsertAsync(model);
                    _proceedAction?.Invoke(model);
                }
            }
            // Reached only when no error navigation happened. The early returns above leave the
            // flag set, so a later ViewAppeared will not await again.
            _readerTaskAwaited = false;
        }

        private void SubscribeFlashAction()
        {
            // The subscriber passed is the literal "App", the same value UnsubscribeFlashAction
            // uses to remove these handlers.
            MessagingCenter.Subscribe<string>("App", "APP_BACKGROUNDED", sender =>
            {
                _backupFlashState = FlashState;
                FlashState = false;
            });
            MessagingCenter.Subscribe<string>("App", "APP_FOREGROUNDED", async sender => 
            {
                // Waits half a second after returning to the foreground before restoring the saved
                // flash state.
                await Task.Delay(500);
                FlashState = _backupFlashState;
            });
        }

        /// <summary>
        /// Called by abort, back, expiry and by a read with an OK or collection-done analysis.
        /// </summary>
        private void UnsubscribeFlashAction()
        {
            MessagingCenter.Unsubscribe<string>("App", "APP_BACKGROUNDED");
            MessagingCenter.Unsubscribe<string>("App", "APP_FOREGROUNDED");
        }
    }
}
