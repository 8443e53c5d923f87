/*
 * Shows a paged list of test results for the signed-in user or for a selected patient, combining
 * remote pages from a result pager with results stored locally in the repository. Sort and test
 * type changes, refresh, view reappearance and the load command all end in LoadResults, which a
 * one-slot semaphore runs one at a time and which shares the pager, Results and the pending count
 * with those callers. Clinic users without a patient see only local results, patients see local
 * and remote results merged, filtered and sorted in memory, and clinic users with a patient get
 * remote pages appended. IsBusy disables every command while work runs.
 */
using Ralvolix.Core.ApiServices.Responses;
using Ralvolix.Core.Data;
using Ralvolix.Core.Extensions;
using Ralvolix.Core.Interfaces;
using Ralvolix.Core.Models;
using Ralvolix.Core.ViewModels.Base;
using Ralvolix.Core.ViewModels.ResultDetail;
using Microsoft.Extensions.Logging;
using MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;

namespace Ralvolix.Core.ViewModels.ResultHistory
{
    public class ResultHistoryViewModel : BaseNavigationViewModel<ResultHistoryParam>
    {
        private readonly ISessionService _sessionService;
        private readonly IResultService _resultService;
        private readonly IMainThread _mainThread;
        private readonly IRepository<ApplicationResultModel> _resultRepository;
        private readonly IConnectivity _connectivity;
        /// <summary>
        /// Null until the first load of a query; sort, test type and refresh set it back to null so
        /// the next load starts a new pager from the first page.
        /// </summary>
        private ResultPager _resultPager;
        /// <summary>
        /// Initial and maximum count of one, so only one LoadResults body runs at a time; it is
        /// released in LoadResults' finally block.
        /// </summary>
        private readonly SemaphoreSlim _loadLock = new(1, 1);

        /// <summary>
        /// Raised by Refresh with a null action when there is no internet, so the view can react to
        /// the missing connection.
        /// </summary>
        private readonly MvxInteraction<Action> _noConnectionInteraction = new();
        public IMvxInteraction<Action> NoConnectionInteraction => _noConnectionInteraction;

        private ResultHistoryStatus _status;
        private Patient _selectedPatient;
        private ObservableCollection<ApplicationResultModel> _results;
        private int? _totalRemoteResultCount;
        /// <summary>
        /// Number of locally stored results already merged into Results; null means none have been
        /// counted yet, which the Skip in LoadResults treats as zero.
        /// </summary>
        private int? _pendingResultsCount;
        private List<TestTypeModel> _testTypes;
        private TestTypeModel _selectedTestType;
        private List<SortOption> _sortOptions;
        private SortOption _selectedSort;
        private bool _isBusy;
        private bool _fromPatientSelection;

        public ResultHistoryViewModel(
            ILoggerFactory logFactory,
            IMvxNavigationService navigationService,
            ISessionService sessionService,
            IResultService resultService,
            IMainThread mainThread,
            IRepository<ApplicationResultModel> resultRepository,
            IConnectivity connectivity
        ) : base(logFactory, navigationService)
        {
            _sessionService = sessionService;
            _resultService = resultService;
            _mainThread = mainThread;
            _resultRepository = resultRepository;
            _connectivity = connectivity;
            Results = new();
            // Each command is disabled while IsBusy is true and rejects overlapping runs; the
            // IsBusy setter re-raises their CanExecute.
            BackCommand = new AsyncCommand(BackAction, _ => !IsBusy, allowsMultipleExecutions: false);
            LoadResultsCommand = new AsyncCommand(LoadResults, _ => !IsBusy, allowsMultipleExecutions: false);
            RefreshCommand = new AsyncCommand(Refresh, _ => !IsBusy, allowsMultipleExecutions: false);
            ResultDetailCommand = new AsyncCommand<ApplicationResultModel>(ResultDetail, _ => !IsBusy, allowsMultipleExecutions: false);
        }

        /// <summary>
        /// Closes the view only when a patient was passed in; without one it just sets and clears
        /// IsBusy.
        /// </summary>
        private async Task BackAction()
        {
            IsBusy = true;

            if (SelectedPatient != null)
            {
                await NavigationService.Close(this);
            }

            IsBusy = false;
        }

        public bool IsBusy
        {
            get => _isBusy;
            // All four commands read IsBusy in their canExecute, so each change must make them
            // re-query it.
            set => SetProperty(ref _isBusy, value, () =>
            {
                LoadResultsCommand.RaiseCanExecuteChanged();
                RefreshCommand.RaiseCanExecuteChanged();
                ResultDetailCommand.RaiseCanExecuteChanged();
                BackCommand.RaiseCanExecuteChanged();
            });
        }

        public IAsyncCommand BackCommand { get; private set; }
        public IAsyncCommand LoadResultsCommand { get; private set; }
        public IAsyncCommand RefreshCommand { get; private set; }
        public IAsyncCommand<ApplicationResultModel> ResultDetailCommand { get; private set; }

        public ResultHistoryStatus Status
        {
            get => _status;
            set => SetProperty(ref _status, value);
        }

        public UserData CurrentUser => _sessionService.UserData;

        public bool IsPatient => _sessionService.IsPatientUser();

        public bool FromPatientSelection
        {
            get => _fromPatientSelection;
            set => SetProperty(ref _fromPatientSelection, value);
        }

        public Patient SelectedPatient
        {
            get => _selectedPatient;
            set => SetProperty(ref _selectedPatient, value, () => BackCommand.RaiseCanExecuteChanged());
        }

        public ObservableCollection<ApplicationResultModel> Results
        {
            get => _results;
            // Moves the CollectionChanged handler from the old list to the new one, so both
            // replacing the list and adding or clearing in place refresh CurrentResultCount and
            // CanLoadMore.
            set
            {
                if (!ReferenceEquals(_results, value) && _results != null)
                {
                    _results.CollectionChanged -= ResultsCollectionChangedEvent;
                }
                SetProperty(ref _results, value, () =>
                {
                    ResultsCollectionChanged();
                    if (_results != null)
                    {
                        _results.CollectionChanged += ResultsCollectionChangedEvent;
                    }
                });
            }
        }

        private void ResultsCollectionChangedEvent(object sender, NotifyCollectionChangedEventArgs e)
        {
            ResultsCollectionChanged();
        }

        private void ResultsCollectionChanged()
        {
            RaisePropertyChanged(() => Results);
            RaisePropertyChanged(() => CurrentResultCount);
            RaisePropertyChanged(() => CanLoadMore);
        }

        public int CurrentResultCount => Results.Count;

        public int? TotalRemoteResultCount
        {
            get => _totalRemoteResultCount;
            set => SetProperty(ref _totalRemoteResultCount, value, () => RaisePropertyChanged(() => CanLoadMore));
        }

        public int? PendingResultsCount
        {
            get => _pendingResultsCount;
            set => SetProperty(ref _pendingResultsCount, value);
        }

        /// <summary>
        /// True when the server holds more results than the remote ones already listed; local
        /// pending results are subtracted first. Example: total 50 and 23 listed, 3 of them
        /// pending, gives 50 &gt; 20, so true. A null total makes the comparison false.
        /// </summary>
        public bool CanLoadMore => TotalRemoteResultCount > (CurrentResultCount - (PendingResultsCount ?? 0));

        public List<TestTypeModel> TestTypes
        {
            get => _testTypes;
            set => SetProperty(ref _testTypes, value);
        }

        public TestTypeModel SelectedTestType
        {
            get => _selectedTestType;
            // Changing the type discards the pager, the pending count and the list, then starts a
            // fresh load on the thread pool; the load lock orders it after any load already
            // running.
            set => SetProperty(ref _selectedTestType, value, () =>
            {
                _resultPager = null;
                PendingResultsCount = null;
                Results.Clear();
                Task.Run(LoadResults);
            });
        }

        public List<SortOption> SortOptions
        {
            get => _sortOptions;
            set => SetProperty(ref _sortOptions, value);
        }

        public SortOption SelectedSort
        {
            get => _selectedSort;
            // Same reset as for the test type, so the new sort is fetched from the first page.
            set => SetProperty(ref _selectedSort, value, () =>
            {
                _resultPager = null;
                PendingResultsCount = null;
                Results.Clear();
                Task.Run(LoadResults);
            });
        }

        public override void Prepare(ResultHistoryParam parameter)
        {
            SelectedPatient = parameter.SelectedPatient;
            FromPatientSelection = parameter.FromPatientSelection;
        }

        public override Task Initialize()
        {
            // Value is the sort key sent to the pager, while Direction drives the in-memory sort
            // applied to merged patient results.
            SortOptions = new()
            {
                new SortOption { Name = TextSource.GetText("Newest"), Value = "-date", Direction = SortDirection.Descending },
                new SortOption { Name = TextSource.GetText("Oldest"), Value = "date", Direction = SortDirection.Ascending }
            };
            // Setting the sort here fires its setter callback, which starts the first load.
            SelectedSort = SortOptions[0];

            // Test type choices come from the selected patient, or from the current user when
            // there is none.
            TestTypes = SelectedPatient != null ? SelectedPatient.TestTypes : CurrentUser.TestTypes;

            return base.Initialize();
        }

        /// <summary>
        /// Being async void, it catches every failure itself. An empty list is left alone;
        /// otherwise a reload runs only when the local result count differs from the one last
        /// merged, for example after a result was stored or uploaded while the view was hidden.
        /// </summary>
        public override async void ViewAppeared()
        {
            if (Results.Count <= 0) return;
            try
            {
                var pendingResultsCount = await LoadPendingResultCount(CancellationToken.None);
                if (pendingResultsCount != PendingResultsCount)
                {
                    await LoadResults();
                }
            }
            catch (Exception e)
            {
                Log.LogWarning(e, "ViewAppeared EF core error");
            }
        }

        private async Task LoadResults()
        {
            // A filter or sort change, ViewAppeared and the commands each start a load, so loads
            // wait for each other instead of sharing the pager and the list.
            await _loadLock.WaitAsync();
            IsBusy = true;
            Status = ResultHistoryStatus.Loading;
            try
            {
                // Clinic users without a patient see only locally stored results, and no remote
                // page is fetched for them.
                if (_sessionService.IsClinicUser() && SelectedPatient == null)
                {
                    var pending = await LoadPendingResults();
                    PendingResultsCount = pending.Count;
                    // Results is bound to the view, so it is changed on the main thread. The pending
                    // results replace the list, as a reload from ViewAppeared finds it filled.
                    await _mainThread.InvokeOnMainThreadAsync(() => Results = new(pending));
                    Status = ResultHistoryStatus.None;
                    return;
                }

                // The pager is created once per query and reused, so each call fetches the next
                // page; it is reset whenever sort, type or refresh clears the list.
                // A filter or sort change while this load waits drops the pager, and then this
                // load's results belong to the old query and are not shown.
                var pager = _resultPager ??= _resultService.GetResultPager(SelectedPatient?.RemoteId ?? CurrentUser.Id, SelectedSort?.Value, SelectedTestType?.Id);

                var newResults = new List<ApplicationResultModel>();

                // Offline, no remote page is fetched and TotalRemoteResultCount keeps its last
                // value; patients still get their local results merged below.
                if (_connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    var loadedResults = await pager.Next();
                    if (pager != _resultPager) return;
                    newResults.AddRange(loadedResults);
                    // The pager's Count is the server total for this query, which CanLoadMore
                    // compares against.
                    TotalRemoteResultCount = pager.Count;
                }

                // Patients merge local results not yet counted, the new remote page and the list
                // already shown. Example: with PendingResultsCount 2 and 3 local results now,
                // Skip(2) adds only the third and the count becomes 3; an unchanged count adds no
                // local result.
                if (_sessionService.IsPatientUser())
                {
                    var pending = await LoadPendingResults();
                    if (pager != _resultPager) return;
                    var allResults = new List<ApplicationResultModel>();
                    if (PendingResultsCount != pending.Count)
                    {
                        allResults.AddRange(pending.Skip(PendingResultsCount ?? 0));
                        PendingResultsCount = pending.Count;
                    }
                    allResults.AddRange(newResults);
                    allResults.AddRange(Results);

                    // The merged list is filtered by the selected type and sorted by Timestamp
                    // here, because local results do not come back in server order; an unknown or
                    // null sort keeps the merge order.
                    IEnumerable<ApplicationResultModel> query = allResults.AsEnumerable();
                    if (SelectedTestType != null)
                        query = query.Where(x => x.TestTypeId == SelectedTestType.Id);

                    query = SelectedSort?.Direction switch
                    {
                        SortDirection.Descending => query.OrderByDescending(x => x.Timestamp),
                        SortDirection.Ascending => query.OrderBy(x => x.Timestamp),
                        _ => query
                    };

                    await _mainThread.InvokeOnMainThreadAsync(() => Results = new(query));
                }

                // Only clinic users with a selected patient reach this point, since those without
                // one returned above; the new page is appended on the main thread.
                if (_sessionService.IsClinicUser())
                {
                    await _mainThread.InvokeOnMainThreadAsync(() => newResults.ForEach(Results.Add));
                }
            }
            catch (Exception e)
            {
                // Errors are logged and not rethrown; the finally block still resets Status and
                // IsBusy and releases the lock so later loads can run.
                Log.LogError(e, "LoadResults failed");
            }
            finally
            {
                Status = ResultHistoryStatus.None;
                IsBusy = false;
                _loadLock.Release();
            }
        }

        /// <summary>
        /// Reads locally stored results for the current user, matched by UserId for clinic users
        /// and by PatientId for patients. The query runs on the thread pool; on any error it logs
        /// and returns an empty list, which callers treat as no pending results.
        /// </summary>
        private async Task<List<ApplicationResultModel>> LoadPendingResults(CancellationToken cancellationToken = default)
        {
            try
            {
                var query = _resultRepository.AsQueryable();
                if (_sessionService.IsClinicUser())
                {
                    query = query.Where(x => x.UserId == CurrentUser.Id);
                }
                if (_sessionService.IsPatientUser())
                {
                    query = query.Where(x => x.PatientId == CurrentUser.Id);
                }

                var results = new List<ApplicationResultModel>();
                await Task.Run(async () =>
                {
                    results = await query.ToListAsync();
                }, cancellationToken);
                return results;
            }
            catch (Exception e)
            {
                Log.LogWarning(e, "LoadPendingResults EF core error");
            }
            return new List<ApplicationResultModel>();
        }

        /// <summary>
        /// Counts the same rows as LoadPendingResults without loading them; on error it logs and
        /// yields 0.
        /// </summary>
        private async Task<int> LoadPendingResultCount(CancellationToken cancellationToken = default)
        {
            try
            {
                var query = _resultRepository.AsQueryable();
                if (_sessionService.IsClinicUser())
                {
                    query = query.Where(x => x.UserId == CurrentUser.Id);
                }
                if (_sessionService.IsPatientUser())
                {
                    query = query.Where(x => x.PatientId == CurrentUser.Id);
                }

                return await Task.Run(() => query.CountAsync(), cancellationToken);
            }
            catch (Exception e)
            {
                Log.LogWarning(e, "LoadPendingResultCount EF core error");
            }
            return 0;
        }

        /// <summary>
        /// Needs internet: offline it raises the no-connection interaction and leaves the list
        /// untouched. Online it resets the pager, the list and both counts, uploads pending local
        /// results, and reloads from the first page.
        /// </summary>
        private async Task Refresh()
        {
            if (_connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                _noConnectionInteraction.Raise(null);
                IsBusy = false;
                return;
            }

            IsBusy = true;
            _resultPager = null;
            Results.Clear();
            TotalRemoteResultCount = null;
            PendingResultsCount = null;

            try
            {
                if (_sessionService.IsClinicUser() && SelectedPatient == null)
                {
                    await _resultService.UploadPendingResults();
                    var offlineResults = await LoadPendingResultCount();
                    // A clinic user without a patient sees only local results, so when none remain
                    // after the upload the view is closed.
                    if (offlineResults == 0)
                    {
                        await NavigationService.Close(this);
                        return;
                    }
                }
                if (_sessionService.IsPatientUser())
                {
                    await _resultService.UploadPendingResults();
                }
                // LoadResults takes the load lock and clears IsBusy itself; the finally block here
                // also covers the close path, which returns without loading.
                await LoadResults();
            }
            catch (Exception e)
            {
                Log.LogWarning(e, "Refresh error");
            }
            finally
            {
                Status = ResultHistoryStatus.None;
                IsBusy = false;
            }
        }

        /// <summary>
        /// Ignores a null selection; otherwise it opens the detail view with the result marked as
        /// finished.
        /// </summary>
        private async Task ResultDetail(ApplicationResultModel result)
        {
            IsBusy = true;

            if (result == null)
            {
                IsBusy = false;
                return;
            }

            var param = new ResultDetailParam
            {
                ResultModel = result,
                IsFinishedResult = true
            };

            await NavigationService.Navigate<ResultDetailViewModel, ResultDetailParam>(param: param);
            IsBusy = false;
        }
    }

    /// <summary>
    /// One sort choice: Name is the localized label, Value the key passed to the result pager, and
    /// Direction the local order used when patient results are merged.
    /// </summary>
    public class SortOption
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public SortDirection Direction { get; set; }
    }
}
