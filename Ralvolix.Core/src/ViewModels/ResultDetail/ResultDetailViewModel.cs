/*
 * Shows one test result passed in through ResultDetailParam, works out how many minutes overdue it
 * is and decides whether its range details are visible. Done either closes the screen for a
 * finished result, or saves the notes, tries to upload pending results and checks whether the
 * result has left the local repository. If the result is still there, WarningCommand asks the view
 * to show a popup through an interaction. The user's answer in that popup then either returns to
 * the wrapper as cancelled or opens the result-recorded screen. If the upload succeeded, Done
 * itself returns to the wrapper with success or opens that screen.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Ralvolix.Core.Data;
using Ralvolix.Core.Enums;
using Ralvolix.Core.Extensions;
using Ralvolix.Core.Interfaces;
using Ralvolix.Core.Models;
using Ralvolix.Core.ViewModels.Base;
using Ralvolix.Core.ViewModels.ResultRecorded;
using Microsoft.Extensions.Logging;
using MvvmCross.Base;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;
using Xamarin.Forms;
using MainThread = Xamarin.Essentials.MainThread;


namespace Ralvolix.Core.ViewModels.ResultDetail

{
    public class ResultDetailViewModel : BaseNavigationViewModel<ResultDetailParam>
    {
        private readonly IRepository<ApplicationResultModel> _resultRepository;
        private readonly ISessionService _sessionService;
        private readonly IResultService _resultService;
        /// <summary>
        /// The interaction carries a callback that the view invokes with the user's yes or no
        /// answer from the warning popup.
        /// </summary>
        private readonly MvxInteraction<System.Action<bool>>  _thirdPartyInteraction = new();
        private readonly IWrapperHelperService _wrapperHelperService;
        private readonly IConnectivity _connectivity;

        public IMvxInteraction<System.Action<bool>> ThirdPartyInteraction => _thirdPartyInteraction;
        
        private bool _isFinished;
        private bool _buttonLock;

        private string _notes;
        private string _overdueText;
        private ApplicationResultModel _result;

        public ResultDetailViewModel(ILoggerFactory logFactory,
            IMvxNavigationService navigationService,
            IRepository<ApplicationResultModel> resultRepository,
            ISessionService sessionService,
            IResultService resultService,
            IMainThread mainThread,
            IWrapperHelperService wrapperHelperService,
            IConnectivity connectivity) : base(logFactory, navigationService)
        {
            _resultRepository = resultRepository;
            _sessionService = sessionService;
            _resultService = resultService;
            _wrapperHelperService = wrapperHelperService;
            _connectivity = connectivity;
            
            // Raises the interaction on the main thread so the view's popup handler runs there,
            // even when the command is executed after the awaits in DoneAction.
            WarningCommand = new MvxCommand( () =>
            {
                mainThread.BeginInvokeOnMainThread(()=>
                {
                    _thirdPartyInteraction.Raise(async (ok) =>
                    {
                        // A confirmed answer returns to the wrapper with Cancelled in wrapper
                        // mode, and otherwise opens the result-recorded screen with this result; a
                        // declined answer keeps the user on this screen.
                        if (ok)
                        {
                            if (WrapperData.IsWrapper)
                            {
                                _wrapperHelperService.ReturnToWrapper(false, EWrapperError.Cancelled);                            
                            }
                            else
                            {
                                await NavigationService.Navigate<ResultRecordedViewModel,ApplicationResultModel>(Result);
                            }
                        }
                    });   
                });
            } );
            
            // Captured once at construction, so later changes to the session's user data are not
            // reflected here.
            CurrentUser = _sessionService.UserData;

            DoneCommand = new AsyncCommand(DoneAction);
        }
        /// <summary>
        /// A new command instance is built on every read of this property.
        /// </summary>
        public IMvxCommand BackCommand => new MvxAsyncCommand(async () =>
        {
            await NavigationService.Close(this);
        });

        public ICommand DoneCommand { get; }
        public ICommand WarningCommand { get; }

        public ApplicationResultModel Result
        {
            get => _result;
            set => this.SetProperty(ref _result, value);
        }
        
        public bool IsFinished
        {
            get => _isFinished;
            set => this.SetProperty(ref _isFinished, value);
        }

        public bool ButtonLock
        {
            get => _buttonLock;
            set => this.SetProperty(ref _buttonLock, value);
        }

        public bool ShowRangeDetails
        {
            get
            {
                if(IsPatient)
                {
                    // Patients see the range only when their matching test type is not blinded;
                    // Find returns null when no test type matches ProductId or Name, and such a
                    // result is treated as blinded.
                    return _sessionService.UserData.TestTypes.Find(x => x.ProductId == Result.TestName || x.Name == Result.TestName)?.ResultBlinded == false && !Result.CalprotectinStatus.Equals(CalprotectinStatus.Invalid);
                }
                else
                {
                    // Users who are not patients see the range for every status except Invalid,
                    // whatever the test type's blinding.
                    return !Result.CalprotectinStatus.Equals(CalprotectinStatus.Invalid);
                }
            }
        }

        public string OverdueText
        {
            get => _overdueText;
            set => this.SetProperty(ref _overdueText, value);
        }

        public override void Prepare(ResultDetailParam parameter)
        {
            Result = parameter.ResultModel;
            IsFinished = parameter.IsFinishedResult;

            // Minutes overdue are computed only when none were stored and an incubation end time
            // was set. Example: an end time of 10:00 UTC and a current time of 10:07:40 give 7.67
            // minutes, which rounds to 8 and is stored as "8". A difference under one minute, or
            // an end time still in the future, leaves MinutesOverdue empty and no overdue text
            // appears.
            if (string.IsNullOrEmpty(Result.MinutesOverdue) && !parameter.ResultModel.IncubationTimerEndDateTime.Equals(default(System.DateTime)))
            {
                var timerOver = System.Math.Round((System.DateTime.UtcNow - parameter.ResultModel.IncubationTimerEndDateTime).TotalMinutes);

                if (timerOver >= 1)
                {
                    Result.MinutesOverdue = timerOver.ToString();
                }
            }

            // The overdue text is built from the two resource fragments placed around the minute
            // count.
            if (!string.IsNullOrEmpty(Result.MinutesOverdue))
            {
                if(Result.MinutesOverdue != "1")
                {
                    OverdueText = TextSource.GetText("OverdueBegin") + Result.MinutesOverdue + TextSource.GetText("OverdueEnd");
                }
                else
                {
                    OverdueText = TextSource.GetText("OverdueBegin") + Result.MinutesOverdue + TextSource.GetText("OverdueEnd");
                }   
            }
        }

        public UserData CurrentUser { get; set; }

        /// <summary>
        /// A finished result shows the plain comment label, and an unfinished one shows the
        /// add-comment label.
        /// </summary>
        public string CommentLabelText => IsFinished ? TextSource.GetText("CommentLabelText") : TextSource.GetText("AddCommentLabelText");

        public string PopupMessage => WrapperData.IsWrapper ? TextSource.GetText("ThirdPartyPopupMessage") : TextSource.GetText("StandardUserPopupMessage");

        public string ConfirmMessage => WrapperData.IsWrapper ? TextSource.GetText("ThirdPartyPopupCancel") : TextSource.GetText("StandardUserPopupConfirm");
        
        public bool IsPatient => _sessionService.IsPatientUser();
            
        public async Task DoneAction()
        {
            // ButtonLock stays true while the save and upload run, and the unfinished branch
            // clears it again on each of its exits.
            ButtonLock = true;
            
            if (IsFinished)
            {
                await NavigationService.Close(this);
            }
            else
            {
                // If the user has added new data, attempt to resave from existing.
                if(!string.IsNullOrEmpty(Result.Notes) || !string.IsNullOrEmpty(Result.MinutesOverdue))
                {
                    // The stored record is updated only when notes or overdue minutes are present.
                    await _resultRepository.UpdateAsync(Result);
                }
                
                // If we are online, but results are still not uploaded, manually upload results.
                if (_connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    // Offline, no upload is attempted, so the check below finds the result still
                    // stored and shows the warning.
                    await _resultService.UploadPendingResults();
                }
                
                // The code treats a result that can no longer be found in the local repository by
                // its Id as uploaded.
                var uploadSuccessful = (await _resultRepository.GetAsync(Result.Id) == null);
                // If the result has been uploaded, then we can navigate.
                if (!uploadSuccessful)
                {
                    // Shows the warning popup and unlocks the button; any further navigation then
                    // depends on the user's answer in the popup.
                    WarningCommand.Execute(null);
                    ButtonLock = false;
                    return;
                }
                
                // In wrapper mode control returns to the wrapper with Success; otherwise the
                // result-recorded screen opens with this result.
                if (WrapperData.IsWrapper)
                {
                    _wrapperHelperService.ReturnToWrapper(true, EWrapperError.Success);
                }
                else
                {
                    await NavigationService.Navigate<ResultRecordedViewModel, ApplicationResultModel>(Result);
                }

                ButtonLock = false;

            }
        }
    }
}
