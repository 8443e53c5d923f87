/*
 * Drives the step-by-step test flow: choosing a patient and test type, then the configured
 * instruction and timer stages, then a reader scan and the result detail screen. Each step works
 * on one SavedFlowState and persists it through the restore-flow service before moving on, which
 * lets StartTest resume at the stored FlowStep after the app is left. Screens are reached by
 * navigation with callback actions. The callbacks re-read the saved state, advance StageStep and
 * FlowIndex, and call ContinueTest, which picks the next stage from the TestFlowConfigurations
 * entry for the result's TestName. After a scan the saved state is cleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ralvolix.Core.Enums;
using Ralvolix.Core.Extensions;
using Ralvolix.Core.Interfaces;
using Ralvolix.Core.Models;
using Ralvolix.Core.ViewModels.Instructions;
using Ralvolix.Core.ViewModels.PatientSelection;
using Ralvolix.Core.ViewModels.ResultDetail;
using Ralvolix.Core.ViewModels.TestSelection;
using Ralvolix.Core.ViewModels.Timer;
using Microsoft.Extensions.Logging;
using MvvmCross.Navigation;
using Xamarin.Forms;

namespace Ralvolix.Core.Services
{
    public class StartTestService : IStartTestService
    {
        private readonly ILogger<StartTestService> _logger;
        private readonly IMvxNavigationService _navigationService;
        private readonly IRestoreFlowService _restoreFlowService;
        private readonly IReaderService _readerService;
        private readonly ISessionService _sessionService;
        private readonly IDeviceParameterService _deviceParameterService;
        private readonly TestFlowConfigurations _flowConfigurationsModel;

        /// <summary>
        /// Stage list that ContinueTest last looked up for the current test name; StageStep indexes
        /// into it.
        /// </summary>
        private List<StageConfig> TestStages { get; set; }

        public StartTestService(ILogger<StartTestService> logger, IMvxNavigationService navigationService, IRestoreFlowService restoreFlowService, IReaderService readerService, ISessionService sessionService, IDeviceParameterService deviceParameterService, TestFlowConfigurations flowConfigurationsModel)
        {
            _logger = logger;
            _navigationService = navigationService;
            _restoreFlowService = restoreFlowService;
            _readerService = readerService;
            _sessionService = sessionService;
            _deviceParameterService = deviceParameterService;
            _flowConfigurationsModel = flowConfigurationsModel;
        }

        public async Task StartTest(ApplicationResultModel resultModel)
        {
            var savedFlowState = _restoreFlowService.GetSavedFlowState();

            // A missing state, or one without a result model, starts a new flow at the first stage
            // with FlowIndex 1 and the current user as owner. Otherwise the stored FlowStep picks
            // where to resume.
            if(savedFlowState?.ResultModel == null)
            {
                resultModel.UserId = _sessionService.UserData.Id;
                PatientSelection(new SavedFlowState()
                {
                    ResultModel = resultModel,
                    StageStep = 0,
                    FlowIndex = 1
                });
            }
            else
            {
                switch(savedFlowState.FlowStep)
                {
                    case FlowSteps.PatientSelection:
                        PatientSelection(savedFlowState);
                        break;
                    case FlowSteps.TestSelection:
                        TestSelection(savedFlowState);
                        break;
                    case FlowSteps.DynamicStages:
                        ContinueTest(savedFlowState);
                        break;
                    // Any other stored step resumes the dynamic stages.
                    default:
                        ContinueTest(savedFlowState);
                        break;
                }
            }
        }

        /// <summary>
        /// Non-clinic users test themselves: the patient is their own user Id, their own test types
        /// are offered, and the patient screen is skipped. Clinic users pick a patient on screen.
        /// The state is persisted marked Clinical before that screen opens, and the callback fills
        /// in the chosen patient's remote Id and test types.
        /// </summary>
        private void PatientSelection(SavedFlowState savedFlowState)
        {
            if (_sessionService.IsNotClinicUser()) //Navigate straight to test selection, no patients
            {
                var userData = _sessionService.UserData;
                savedFlowState.ResultModel.ResultSource = ResultSource.Self;
                savedFlowState.ResultModel.PatientId = userData.Id;
                savedFlowState.TestTypes = userData.TestTypes;
                savedFlowState.FlowStep = FlowSteps.TestSelection;

                _restoreFlowService.UpdateFlowState(savedFlowState);
                TestSelection(savedFlowState);
            }
            else
            {
                savedFlowState.ResultModel.ResultSource = ResultSource.Clinical;
                _restoreFlowService.UpdateFlowState(savedFlowState);

                _navigationService.Navigate<PatientSelectionViewModel, PatientSelectionParameter>(new PatientSelectionParameter()
                {
                    ResultModel = savedFlowState.ResultModel,
                    ProceedAction = selectedPatient =>
                    {
                        savedFlowState.ResultModel.PatientId = selectedPatient.RemoteId;
                        savedFlowState.TestTypes = selectedPatient.TestTypes;
                        savedFlowState.FlowStep = FlowSteps.TestSelection;

                        _restoreFlowService.UpdateFlowState(savedFlowState);
                        TestSelection(savedFlowState);
                    },
                    FromTabBar = false
                });
            }
        }

        /// <summary>
        /// Chooses the test type in one of three ways. Each way sets the patient thresholds and
        /// device parameters, resets CarouselStep, marks FlowStep as DynamicStages, persists and
        /// continues. With no test types and no matching name, no branch runs and nothing further
        /// happens.
        /// </summary>
        private void TestSelection(SavedFlowState savedFlowState)
        {

            // A test name already set, for example on resume or from a partner app, skips the
            // chooser when it matches an offered type. Device parameters kept from before stay.
            if (!string.IsNullOrWhiteSpace(savedFlowState.ResultModel.TestName) && savedFlowState.TestTypes.Any(x => x.ProductId == savedFlowState.ResultModel.TestName))
            {
                var testType = savedFlowState.TestTypes.First(x => x.ProductId == savedFlowState.ResultModel.TestName);
                savedFlowState.ResultModel.PatientParameters = new PatientParameters
                {
                    HighThreshold = testType.HighThreshold,
                    ModerateThreshold = testType.ModerateThreshold
                };
                savedFlowState.ResultModel.DeviceParameters ??= _deviceParameterService.GetDeviceParameters(testType.Id);

                savedFlowState.CarouselStep = 0;
                savedFlowState.FlowStep = FlowSteps.DynamicStages;

                _restoreFlowService.UpdateFlowState(savedFlowState);
                ContinueTest(savedFlowState);
            }
            else if(savedFlowState.TestTypes.Count > 1)
            {
                // This callback sets only the thresholds and device parameters. ContinueTest finds
                // stages by ResultModel.TestName, so that name must be on the result model handed
                // to the chooser by the time it calls back.
                _navigationService.Navigate<TestSelectionViewModel, TestSelectionParameter>(new TestSelectionParameter
                {
                    ResultModel = savedFlowState.ResultModel,
                    TestTypes = savedFlowState.TestTypes,
                    ProceedAction = selectedTest =>
                    {
                        savedFlowState.ResultModel.PatientParameters = new PatientParameters
                        {
                            HighThreshold = selectedTest.HighThreshold,
                            ModerateThreshold = selectedTest.ModerateThreshold
                        };

                        // For prototype - Gets Test Parameters Here (TPS)
                        savedFlowState.ResultModel.DeviceParameters = _deviceParameterService.GetDeviceParameters(selectedTest.Id);

                        savedFlowState.CarouselStep = 0;
                        savedFlowState.FlowStep = FlowSteps.DynamicStages;

                        _restoreFlowService.UpdateFlowState(savedFlowState);
                        ContinueTest(savedFlowState);
                    }
                });
            }
            else if(savedFlowState.TestTypes.Count == 1)
            {
                // A single type is taken without a screen. Its product id becomes the TestName
                // that ContinueTest keys on, and its Id becomes the TestTypeId.
                savedFlowState.ResultModel.TestName = savedFlowState.TestTypes[0].ProductId;
                savedFlowState.ResultModel.TestTypeId = savedFlowState.TestTypes[0].Id;
                savedFlowState.ResultModel.PatientParameters = new PatientParameters
                {
                    HighThreshold = savedFlowState.TestTypes.First().HighThreshold,
                    ModerateThreshold = savedFlowState.TestTypes.First().ModerateThreshold
                };

                savedFlowState.ResultModel.DeviceParameters = _deviceParameterService.GetDeviceParameters(savedFlowState.TestTypes[0].Id);

                savedFlowState.CarouselStep = 0;
                savedFlowState.FlowStep = FlowSteps.DynamicStages;

                _restoreFlowService.UpdateFlowState(savedFlowState);
                ContinueTest(savedFlowState);
            }
        }

        /// <summary>
        /// Declared async void with no await, so its body runs synchronously. An exception such as
        /// Test Not Found does not reach the caller; it is raised on the synchronization context.
        /// </summary>
        private async void ContinueTest(SavedFlowState savedFlowState)
        {
            if(_flowConfigurationsModel.TestConfigurations.ContainsKey(savedFlowState.ResultModel.TestName))
            {
                TestStages = _flowConfigurationsModel.TestConfigurations[savedFlowState.ResultModel.TestName];
            }
            else
            {
                throw new System.Exception("Test Not Found");
            }

            // StageStep picks the stage, and lastItem is true only on the final one. For example,
            // with 4 stages, StageStep 3 gives 3 == 4 - 1.
            var currentStage = TestStages[savedFlowState.StageStep];
            var lastItem = savedFlowState.StageStep == TestStages.Count - 1;

            /// check if stage is instruction or timer stage and process accordingly.
            if (currentStage.Pages != null)
            {
                // Pages take precedence: a stage with both pages and a timer is treated as
                // instructions, and a stage with neither navigates nowhere.
                InstructionStage(savedFlowState,currentStage, lastItem);
            }
            else if (currentStage.TimerConfiguration != null)
            {
                TimerPage(savedFlowState,currentStage);
            }
        }

        /// <summary>
        /// Opens the instruction carousel at the saved CarouselStep and wires two callbacks that
        /// keep the restore-flow state in step with the screen.
        /// </summary>
        private void InstructionStage(SavedFlowState savedFlowState, StageConfig stageConfig, bool lastItem)
        {
            _navigationService.Navigate<InstructionViewModel, InstructionParameter>(new InstructionParameter()
            {
                LastItem = lastItem,
                StartingIndex = savedFlowState.CarouselStep,
                StageConfig = stageConfig,
                FlowIndex = savedFlowState.FlowIndex,
                PrecedesDetail = stageConfig.PreceedsDetail,
                ProceedAction = (DateTime? endDateTime, bool skipped) => {
                    // Prefers the stored state, which holds any progress saved since the screen
                    // opened. The captured state is used only when nothing is stored.
                    var restoredState = _restoreFlowService.GetSavedFlowState();
                    if (restoredState != null) savedFlowState = restoredState;

                    savedFlowState.CarouselStep = 0;
                    // FlowIndex counts pages across the whole flow, while StageStep moves on by
                    // one. For example, FlowIndex 1 and a 3-page stage give 4 for the next stage.
                    savedFlowState.FlowIndex = savedFlowState.FlowIndex + stageConfig.Pages.Count;
                    savedFlowState.StageStep++;

                    // Don't update flow until result part of back
                    if (!stageConfig.PreceedsDetail)
                    {
                        // The advanced step is saved only here. A stage that precedes the detail
                        // screen keeps its old StageStep in storage, so a resume before the result
                        // reopens this stage.
                        _restoreFlowService.UpdateFlowState(savedFlowState);
                    }

                    if (stageConfig.PreceedsScan)
                    {
                        // Clears any timer end left from an earlier stage before the reader
                        // starts.
                        savedFlowState.TimerEnd = null;
                        _readerService.StartReader(savedFlowState.ResultModel, (resultModel) =>
                        {
                            // The reader's callback wipes the stored flow first. A following
                            // ContinueTest then proceeds from the in-memory state alone, with
                            // nothing left to resume.
                            _restoreFlowService.ClearSavedFlowState();

                            /// add end data time to result model if not skipped
                            if (!skipped && endDateTime != null)
                            {
                                resultModel.IncubationTimerEndDateTime = (DateTime)endDateTime;
                            }

                            // The detail screen receives the flow's own result model and opens it
                            // as not yet finished.
                            if (stageConfig.PreceedsDetail)
                            {
                                var detailViewModelParam = new ResultDetailParam()
                                {
                                    ResultModel = savedFlowState.ResultModel,
                                    IsFinishedResult = false
                                };

                                _navigationService.Navigate<ResultDetailViewModel, ResultDetailParam>(detailViewModelParam);
                            }
                            else
                            {
                                ContinueTest(savedFlowState);
                            }
                        });
                    }
                    else if (stageConfig.PreceedsDetail)
                    {
                        // Without a scan, the detail screen opens at once, and the saved flow, not
                        // updated above, still holds this stage.
                        var detailViewModelParam = new ResultDetailParam()
                        {
                            ResultModel = savedFlowState.ResultModel,
                            IsFinishedResult = false
                        };

                        _navigationService.Navigate<ResultDetailViewModel, ResultDetailParam>(detailViewModelParam);
                    }
                    else
                    {
                        ContinueTest(savedFlowState);
                    }
                },
                IndexChangedAction = index =>
                {
                    /// Save data to database about screen carousel index updated due to swipe etc.
                    /// means flow can restart from same index if user leaves and comes back.
                    var restoredState = _restoreFlowService.GetSavedFlowState();
                    if (restoredState != null) savedFlowState = restoredState;

                    savedFlowState.CarouselStep = index;
                    _restoreFlowService.UpdateFlowState(savedFlowState);
                }
            });
        }

        /// <summary>
        /// Builds the timer screen from the stage's TimerConfiguration, with the colour strings
        /// parsed as hex by Color.FromHex. It passes the saved TimerEnd, set by TimerStartedAction,
        /// so a resumed flow hands the screen the same end time; it is null when no timer has
        /// started.
        /// </summary>
        private void TimerPage(SavedFlowState savedFlowState, StageConfig stageConfig)
        {
            _navigationService.Navigate<TimerViewModel, TimerParameter>(new TimerParameter()
            {
                PatientUserCanSkip =  stageConfig.TimerConfiguration.PatientUserCanSkip,
                EndDateTime = savedFlowState?.TimerEnd,
                TotalLength = stageConfig.TimerConfiguration.TimerLength,
                CanProceed = stageConfig.TimerConfiguration.WindowOfOpportunity,
                WarningSpan = stageConfig.TimerConfiguration.WarningSpan,
                FlowIndex = savedFlowState.FlowIndex,
                TitleKey = stageConfig.TitleKey,
                StepKey = stageConfig.TimerConfiguration.StepKey,
                ContentKey = stageConfig.TimerConfiguration.ContentKey,
                StartButtonKey = stageConfig.TimerConfiguration.StartButtonKey,
                ContinueButtonKey = stageConfig.TimerConfiguration.ContinueButtonKey,
                SkipButtonKey = stageConfig.TimerConfiguration.SkipButtonKey,
                SkipTitleKey = stageConfig.TimerConfiguration.SkipTitleKey,
                SkipMessageKey = stageConfig.TimerConfiguration.SkipMessageKey,
                CanProceedColor = Color.FromHex(stageConfig.TimerConfiguration.CanProceedColor),
                CanNotProceedColor = Color.FromHex(stageConfig.TimerConfiguration.CanNotProceedColor),
                StageConfig = stageConfig,
                ProceedAction = (DateTime? endDateTime, bool skipped)  =>
                {
                    // As in InstructionStage, the stored state is used over the captured one.
                    var restoredState = _restoreFlowService.GetSavedFlowState();
                    if (restoredState != null) savedFlowState = restoredState;

                    savedFlowState.CarouselStep = 0;
                    // TimerEnd is cleared on leaving the timer so the next timer stage does not
                    // inherit it.
                    savedFlowState.TimerEnd = null;

                    if (!stageConfig.PreceedsScan)
                    {
                        // A timer stage counts as one step, so FlowIndex 5 becomes 6. For a scan
                        // stage, both counters advance only after the reader returns.
                        savedFlowState.FlowIndex++;
                        savedFlowState.StageStep++;

                        _restoreFlowService.UpdateFlowState(savedFlowState);
                    }

                    if (stageConfig.PreceedsScan)
                    {
                        _readerService.StartReader(savedFlowState?.ResultModel, (resultModel) =>
                        {
                            savedFlowState.FlowIndex++;
                            savedFlowState.StageStep++;

                            // The advanced state is saved and then cleared straight away. Storage
                            // ends empty, and later stages use the in-memory state.
                            _restoreFlowService.UpdateFlowState(savedFlowState);
                            _restoreFlowService.ClearSavedFlowState();

                            /// add end data time to result model if not skipped
                            if (!skipped && endDateTime != null)
                            {
                                resultModel.IncubationTimerEndDateTime = (DateTime)endDateTime;
                            }

                            if (stageConfig.PreceedsDetail)
                            {
                                var detailViewModelParam = new ResultDetailParam()
                                {
                                    ResultModel = savedFlowState.ResultModel,
                                    IsFinishedResult = false
                                };

                                _navigationService.Navigate<ResultDetailViewModel, ResultDetailParam>(detailViewModelParam);
                            }
                            else
                            {
                                ContinueTest(savedFlowState);
                            }

                        });
                    }
                    else if (stageConfig.PreceedsDetail)
                    {
                        var detailViewModelParam = new ResultDetailParam()
                        {
                            ResultModel = savedFlowState.ResultModel,
                            IsFinishedResult = false
                        };

                        _navigationService.Navigate<ResultDetailViewModel, ResultDetailParam>(detailViewModelParam);
                    }
                    else
                    {
                        ContinueTest(savedFlowState);
                    }
                },
                TimerStartedAction = endDateTime =>
                {
                    // Stores the end time as soon as the timer starts, so a resume can pass it
                    // back in as EndDateTime.
                    savedFlowState.TimerEnd = endDateTime;
                    _restoreFlowService.UpdateFlowState(savedFlowState);
                }
            });
        }
    }
}
