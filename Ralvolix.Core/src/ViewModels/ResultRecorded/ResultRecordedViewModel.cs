/*
 * Shows a just-recorded test result and offers three follow-ups: going back to the dashboard,
 * viewing results, or repeating the same test. Prepare stores the incoming ApplicationResultModel
 * in ResultModel, and RepeatTestAction reads from it later, so a non-null model must have been
 * supplied before a repeat is requested. Dashboard and results navigation both go through
 * BufferViewModel, and the results route passes the target view model type to it.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Ralvolix.Core.Extensions;
using Ralvolix.Core.Interfaces;
using Ralvolix.Core.Models;
using Ralvolix.Core.ViewModels.Base;
using Ralvolix.Core.ViewModels.Buffer;
using Ralvolix.Core.ViewModels.PatientSelection;
using Ralvolix.Core.ViewModels.ResultDetail;
using Ralvolix.Core.ViewModels.ResultHistory;
using Microsoft.Extensions.Logging;
using MvvmCross.Navigation;
using Xamarin.CommunityToolkit.ObjectModel;

namespace Ralvolix.Core.ViewModels.ResultRecorded
{
    public class ResultRecordedViewModel : BaseNavigationViewModel<ApplicationResultModel>
    {
        private readonly IReaderService _readerService;
        private readonly ISessionService _sessionService;
        private ApplicationResultModel _resultModel;

        public ResultRecordedViewModel(ILoggerFactory logFactory, IMvxNavigationService navigationService, IReaderService readerService,
            ISessionService sessionService) : base(logFactory, navigationService)
        {
            _readerService = readerService;
            _sessionService = sessionService;
            
            BackToDashboardCommand = new AsyncCommand(async () =>
            {
                await NavigationService.Navigate<BufferViewModel>();
            });

            RepeatTestCommand = new AsyncCommand(RepeatTestAction);
            ViewResultsCommand = new AsyncCommand(ViewResultsAction);
        }

        public ICommand BackToDashboardCommand { get; }
        public ICommand ViewResultsCommand { get; }
        public ICommand RepeatTestCommand { get; }

        public ApplicationResultModel ResultModel
        {
            get => _resultModel;
            set => SetProperty(ref _resultModel, value);
        }

        public bool IsPatient => _sessionService.IsPatientUser();

        public async Task ViewResultsAction()
        {
            // Clinic users are sent to patient selection first; any other user goes straight to
            // result history. Either way BufferViewModel receives the chosen type as its
            // parameter.
            var targetViewModelType = _sessionService.IsClinicUser() ? typeof(PatientSelectionViewModel) : typeof(ResultHistoryViewModel);
            await NavigationService.Navigate<BufferViewModel, System.Type>(targetViewModelType);
        }

        public Task RepeatTestAction()
        {
            // Only these six fields are carried into the new request and every other field keeps
            // its default, so the repeat starts from the same patient, user, parameters, batch and
            // test. This reads ResultModel, so Prepare must have set it.
            var request = new ApplicationResultModel
            {
                PatientId = ResultModel.PatientId,
                UserId = ResultModel.UserId,
                PatientParameters = ResultModel.PatientParameters,
                DeviceParameters = ResultModel.DeviceParameters,
                Batch = ResultModel.Batch,
                TestName = ResultModel.TestName
            };

            // The callback receives the reader's new result and opens the detail page with
            // IsFinishedResult false; the navigation task inside the callback is not awaited.
            return _readerService.StartReader(request, result =>
            {
                var param = new ResultDetailParam
                {
                    ResultModel = result,
                    IsFinishedResult = false
                };

                NavigationService.Navigate<ResultDetailViewModel, ResultDetailParam>(param);
            });
        }

        public override void Prepare(ApplicationResultModel parameter)
        {
            // A null parameter leaves any ResultModel already held in place instead of clearing
            // it.
            if (parameter != null)
            {
                ResultModel = parameter;
            }
        }
    }
}
