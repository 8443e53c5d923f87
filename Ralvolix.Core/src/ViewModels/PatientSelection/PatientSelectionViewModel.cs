/*
 * Lets a user pick a patient, either to attach a test result to them or, when opened from the tab
 * bar, to view that patient's result history. Prepare stores the navigation parameter.
 * ViewAppeared loads patients from a local store, syncing with the server first when online, and
 * search or barcode scan narrow or pick from that list. Every selection, tapped or scanned, goes
 * through ItemTappedCommand, which raises a confirmation interaction and acts only when the view
 * reports ok. Abort and selection prompts are raised on the main thread; loading runs on a
 * background task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ralvolix.Core.Data;
using Ralvolix.Core.Extensions;
using Ralvolix.Core.Interfaces;
using Ralvolix.Core.Models;
using Ralvolix.Core.ViewModels.BarcodeReader;
using Ralvolix.Core.ViewModels.Base;
using Ralvolix.Core.ViewModels.ResultHistory;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Ralvolix.Core.Services;
using Microsoft.Extensions.Logging;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials.Interfaces;
using Xamarin.Essentials;

namespace Ralvolix.Core.ViewModels.PatientSelection
{
    /// <summary>
    /// Navigation argument read in Prepare; FromTabBar switches both the appearance logic and what
    /// a confirmed selection does.
    /// </summary>
    public class PatientSelectionParameter
    {
        /// <summary>
        /// Optional when it also needs to save the result, has to be complete with all values assigned
        /// </summary>
        public ApplicationResultModel ResultModel { get; set; }

        /// <summary>
        /// Action used to call the next navigation
        /// </summary>
        public Action<Patient> ProceedAction { get; set; }

        /// <summary>
        /// To know if is comming from the tabbar
        /// </summary>
        public bool FromTabBar { get; set; }
    }

    public class PatientSelectionViewModel : BaseNavigationViewModel<PatientSelectionParameter>
    {
        private readonly IRestoreFlowService _restoreFlowService;
        private readonly IPatientService _patientService;
        private readonly IRepository<ApplicationResultModel> _resultRepository;
        private readonly ISessionService _sessionService;
        private readonly IConnectivity _connectivity;
        /// <summary>
        /// Count of stored results for the current user, refreshed in ViewAppeared when opened from
        /// the tab bar.
        /// </summary>
        private int _pendingResultCount;
        /// <summary>
        /// Marks that the first tab-bar appearance has been skipped; later appearances then load
        /// data.
        /// </summary>
        private bool _hasAppeared;

        public PatientSelectionViewModel(
            IMainThread mainThread,
            ILoggerFactory logFactory,
            IMvxNavigationService navigationService,
            IRestoreFlowService restoreFlowService,
            IPatientService patientService,
            IRepository<ApplicationResultModel> resultRepository,
            ISessionService sessionService,
            IConnectivity connectivity) : base(logFactory, navigationService)
        {
            ScanPatientBarcodeCommand = new MvxCommand(ScanTestBarcode);
            SearchPatientsCommand = new MvxCommand(SearchPatients);

            _restoreFlowService = restoreFlowService;
            _patientService = patientService;
            _resultRepository = resultRepository;
            _sessionService = sessionService;
            _connectivity = connectivity;

            // Asks the view for confirmation through AbortInteraction; the test flow is terminated
            // only when the view passes true.
            AbortCommand = new MvxCommand(() =>
            {
                mainThread.BeginInvokeOnMainThread(() =>
                {
                    _abortInteraction.Raise((ok) =>
                    {
                        if (ok)
                        {
                            _restoreFlowService.TerminateTestFlow();
                        }
                    });
                });
            });

            ItemTappedCommand = new MvxCommand<Patient>((selectedPatient) =>
            {
                var localizableSelectedString = TextSource.GetText("SelectedFormat");
                // The localized format receives FullName and RemoteId as its two arguments; the
                // text is set before the prompt so the view can show it.
                SelectedPatientText = string.Format(localizableSelectedString, selectedPatient.FullName, selectedPatient.RemoteId);

                mainThread.BeginInvokeOnMainThread(() =>
                {
                    _selectedInteraction.Raise((ok) =>
                    {
                        if (ok)
                        {
                            // From the tab bar the patient's result history is opened; otherwise
                            // the patient is written into the result being recorded and the
                            // caller's ProceedAction continues the flow.
                            if (Parameter.FromTabBar)
                            {
                                var param = new ResultHistoryParam
                                {
                                    FromPatientSelection = true,
                                    SelectedPatient = selectedPatient
                                };
                                NavigationService.Navigate<ResultHistoryViewModel, ResultHistoryParam>(param);
                            }
                            else
                            {
                                // Needs a ResultModel from the parameter on this path; the tab-bar
                                // path never reads it.
                                ResultModel.PatientId = selectedPatient.RemoteId;
                                Parameter?.ProceedAction?.Invoke(selectedPatient);
                            }
                        }
                    });
                });
            });

            // Clearing TestName before closing drops the test choice from the result model passed
            // in, when stepping back.
            PreviousCommand = new MvxCommand(() =>
            {
                ResultModel.TestName = null;
                NavigationService.Close(this);
            });

            RefreshCommand = new AsyncCommand(Refresh);
        }

        public IMvxCommand AbortCommand { get; }

        public IMvxCommand ItemTappedCommand { get; }

        public IMvxCommand PreviousCommand { get; }

        public System.Windows.Input.ICommand ScanPatientBarcodeCommand { get; }

        public System.Windows.Input.ICommand SearchPatientsCommand { get; }

        public IAsyncCommand RefreshCommand { get; }


        private MvxInteraction<Action<bool>> _abortInteraction = new MvxInteraction<Action<bool>>();
        public IMvxInteraction<Action<bool>> AbortInteraction => _abortInteraction;

        private MvxInteraction<Action<bool>> _selectedInteraction = new MvxInteraction<Action<bool>>();
        public IMvxInteraction<Action<bool>> SelectedInteraction => _selectedInteraction;

        private List<Patient> _filteredPatients;
        public List<Patient> FilteredPatients
        {
            get => _filteredPatients;
            set => SetProperty(ref _filteredPatients, value);
        }

        private List<Patient> _patients;
        public List<Patient> Patients
        {
            get => _patients;
            set => SetProperty(ref _patients, value);
        }

        private string _selectedPatientText;
        public string SelectedPatientText
        {
            get => _selectedPatientText;
            set => SetProperty(ref _selectedPatientText, value);
        }

        private ApplicationResultModel _resultModel;
        public ApplicationResultModel ResultModel
        {
            get => _resultModel;
            set => SetProperty(ref _resultModel, value);
        }

        private PatientSelectionParameter _parameter;
        public PatientSelectionParameter Parameter
        {
            get => _parameter;
            set => SetProperty(ref _parameter, value);
        }

        private string _searchText;
        public string SearchText
        {
            get => _searchText;
            set => SetProperty(ref _searchText, value);
        }

        private bool _listViewRefreshing;
        public bool ListViewRefreshing
        {
            get => _listViewRefreshing;
            set => SetProperty(ref _listViewRefreshing, value);
        }

        #region Lifecycle Methods

        /// <summary>
        /// Declared async void, so the framework does not wait for loading; exceptions inside the
        /// Task.Run body are caught and logged here. Example from the tab bar: the first appearance
        /// only sets _hasAppeared; on a later appearance with 2 stored results for the user, result
        /// history opens and patients are not loaded; with 0 results, patients load.
        /// </summary>
        public override async void ViewAppeared()
        {
            base.ViewAppeared();

            // When not from the tab bar, every appearance loads patients, including the first.
            if (Parameter.FromTabBar && !_hasAppeared)
            {
                _hasAppeared = true;
                return;
            }

            try
            {
                await Task.Run(async () =>
                {
                    if (Parameter.FromTabBar)
                    {
                        // Counts every stored result whose UserId matches the logged-in user's Id.
                        _pendingResultCount = await _resultRepository
                            .AsQueryable()
                            .Where(x => x.UserId == _sessionService.UserData.Id)
                            .CountAsync();

                        if (_pendingResultCount > 0)
                        {
                            var param = new ResultHistoryParam
                            {
                                FromPatientSelection = true
                            };

                            await NavigationService.Navigate<ResultHistoryViewModel, ResultHistoryParam>(param);
                            return;
                        }
                    }

                    await LoadPatients();
                });
            }
            catch (Exception e)
            {
                Log.LogError(e, "ViewAppeared task error");
            }
        }
        #endregion

        /// <summary>
        /// Requires Patients to be loaded, since the valid IDs are built from it. The camera
        /// permission is requested, then rechecked, and the scan stops unless it is Granted.
        /// </summary>
        public async void ScanTestBarcode()
        {
            _ = await Permissions.RequestAsync<Permissions.Camera>();
            var cameraStatus = await Permissions.CheckStatusAsync<Permissions.Camera>();

            if (cameraStatus != PermissionStatus.Granted)
            {
                Log.LogError("Camera permission denied on patient barcode scan");
                return;
            }

            // Passed to the barcode reader and reused below to reject scans that are not a listed
            // patient's RemoteId.
            var validStrings = Patients.Select(item => item.RemoteId.ToString()).ToList();

            var barcodeValue = await NavigationService.Navigate<BarcodeReaderViewModel, BarcodeReaderParameter, string>(new BarcodeReaderParameter
            {
                ValidStrings = validStrings
            });

            if (string.IsNullOrEmpty(barcodeValue))
            {
                Log.LogWarning("Barcode reader returned empty");
                return;
            }

            if (!validStrings.Contains(barcodeValue))
            {
                Log.LogWarning("Barcode reader value is not a valid patientId");
                return;
            }

            // The lookup compares the full RemoteId string exactly, as the check above does.
            var scannedPatient = Patients.Find(x => x.RemoteId.ToString() == barcodeValue);
            // Reuses the tap flow, so a scan still needs the same confirmation before anything
            // happens.
            ItemTappedCommand.Execute(scannedPatient);
        }

        /// <summary>
        /// ResultModel is copied out of the parameter so the commands can use it directly.
        /// </summary>
        public override void Prepare(PatientSelectionParameter parameter)
        {
            ResultModel = parameter.ResultModel;
            Parameter = parameter;
        }

        #region PrivateMethods

        private async Task LoadPatients()
        {
            // The indicator is set only when no list exists yet; after Refresh, Patients is an
            // empty list, not null, so it stays false here.
            ListViewRefreshing = Patients == null;

            // Without internet access both syncs are skipped and the list comes from whatever is
            // stored locally; with access, patients sync before the current user's info, each
            // awaited in turn.
            if (_connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                await _patientService.SyncLocalPatients().BenchmarkTask(Log, nameof(_patientService.SyncLocalPatients));
                await _patientService.SyncCurrentUserInfo().BenchmarkTask(Log, nameof(_patientService.SyncCurrentUserInfo));
            }

            Patients = await _patientService.GetLocalPatients();
            // Both properties now hold the same list instance, so any previous search filter is
            // discarded.
            FilteredPatients = Patients;

            ListViewRefreshing = false;
        }

        private void SearchPatients()
        {
            // A null SearchText is treated as empty, since string.Contains throws on a null argument.
            var searchText = SearchText ?? string.Empty;
            // Matches case-insensitively on RemoteId, FullName or UserName. An empty search
            // matches every patient, and a null Patients leaves FilteredPatients null. Example:
            // "ann" matches any FullName containing "Ann".
            FilteredPatients = Patients?.FindAll(x =>
                x.RemoteId.ToString().Contains(searchText, StringComparison.CurrentCultureIgnoreCase) ||
                x.FullName.Contains(searchText, StringComparison.CurrentCultureIgnoreCase) ||
                x.UserName.Contains(searchText, StringComparison.CurrentCultureIgnoreCase));
        }

        private async Task Refresh()
        {
            // Clears the list in place, which also empties FilteredPatients, since after a load
            // both refer to the same list.
            Patients?.Clear();
            await LoadPatients();
        }
        #endregion
    }
}
