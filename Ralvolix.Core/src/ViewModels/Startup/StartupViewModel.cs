/*
 * Decides where the app goes after launch. The first ViewAppeared starts a background sequence
 * that initialises the session, logs out a user whose third-party flag disagrees with wrapper
 * mode, and sends logged-out users to onboarding or login. For logged-in users who are online, it
 * syncs user info and checks the app version; that check can halt startup with a mandatory-update
 * prompt or pause it with an optional one whose callback resumes it. ContinueStartup then
 * initialises the database, syncs reference data while online, and HandlePolicies enforces EULA
 * and privacy acceptance before routing to PIN entry, a direct test start or the dashboard.
 */
using System;
using System.Threading.Tasks;
using Ralvolix.Core.ApiServices.Interfaces;
using Ralvolix.Core.ApiServices.Requests;
using Ralvolix.Core.Data;
using Ralvolix.Core.Enums;
using Ralvolix.Core.Extensions;
using Ralvolix.Core.Interfaces;
using Ralvolix.Core.Models;
using Ralvolix.Core.Services;
using Ralvolix.Core.ViewModels.Base;
using Ralvolix.Core.ViewModels.Buffer;
using Ralvolix.Core.ViewModels.Login;
using Ralvolix.Core.ViewModels.Onboarding;
using Ralvolix.Core.ViewModels.PinEntry;
using Ralvolix.Core.ViewModels.Policy;
using Microsoft.Extensions.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;

namespace Ralvolix.Core.ViewModels.Startup
{
    public class StartupViewModel : BaseNavigationViewModel
    {
        /// <summary>
        /// Static, so the optional update prompt appears at most once per process, even when a new
        /// StartupViewModel instance runs startup again.
        /// </summary>
        private static bool updateAlertHasAppeared;
        
        private readonly ISessionService _sessionService;
        private readonly IBatchService _batchService;
        private readonly IPatientService _patientService;
        private readonly IStartTestService _startTestService;
        private readonly IDeviceParameterService _deviceParameterService;
        private readonly ILocalisationService _localisationService;
        private readonly IMainThread _mainThread;
        private readonly IConnectivity _connectivity;
        private readonly ISqliteConnectionFactory _connectionFactory;
        private readonly IPostNotificationsPermission _postNotificationsPermission;
        private readonly IBrowser _browser;
        private readonly IVersionControlClient _versionControlClient;
        private readonly IAppInfo _appInfo;
        private readonly IDeviceInfo _deviceInfo;
        private readonly IReaderConfigurationService _readerConfigurationService;

        /// <summary>
        /// Per-instance guard: later ViewAppeared calls on the same instance do not rerun the
        /// startup sequence.
        /// </summary>
        private bool _hasAppeared;
        
        /// <summary>
        /// The view subscribes to these interactions to show the update dialogs; both are raised on
        /// the main thread because startup itself runs in the background.
        /// </summary>
        public IMvxInteraction<BaseConfirmAction> MandatoryUpdateInteraction => _mandatoryUpdateInteraction;
        private readonly MvxInteraction<BaseConfirmAction> _mandatoryUpdateInteraction = new();
        
        public IMvxInteraction<BaseConfirmAction> OptionalUpdateInteraction => _optionalUpdateInteraction;
        private readonly MvxInteraction<BaseConfirmAction> _optionalUpdateInteraction = new();
        
        public StartupViewModel(IMvxNavigationService navigationService, ILoggerFactory logFactory, ISessionService sessionService, 
            IBatchService batchService, IPatientService patientService, IStartTestService startTestService, IDeviceParameterService deviceParameterService, 
            ILocalisationService localisationService, IAppInfo appInfo, IDeviceInfo deviceInfo, IBrowser browser, IReaderConfigurationService readerConfigurationService,
            IVersionControlClient versionControlClient, IMainThread mainThread, IConnectivity connectivity, ISqliteConnectionFactory connectionFactory,
            IPostNotificationsPermission postNotificationsPermission) : base(logFactory, navigationService)
        {
            _sessionService = sessionService;
            _batchService = batchService;
            _patientService = patientService;
            _startTestService = startTestService;
            _deviceParameterService = deviceParameterService;
            _localisationService = localisationService;
            _appInfo = appInfo;
            _deviceInfo = deviceInfo;
            _versionControlClient = versionControlClient;
            _mainThread = mainThread;
            _connectivity = connectivity;
            _connectionFactory = connectionFactory;
            _postNotificationsPermission = postNotificationsPermission;
            _browser = browser;
            _readerConfigurationService = readerConfigurationService;
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            
            RunAppStartup();
        }

        private void RunAppStartup()
        {
            if (_hasAppeared)
                return;

            _hasAppeared = true;
            
            // Runs off the UI thread and is not awaited, so ViewAppeared returns at once. The
            // continuation only runs when the task faults and logs the flattened exception;
            // successful runs pass through it silently.
            Task.Run(async () =>
                {
                    await _sessionService.Init();

                    if (_sessionService.LoggedIn)
                    {
                        // If the logged in user type doesn't match the wrapper mode, log out.
                        if (_sessionService.ThirdPartyUser != WrapperData.IsWrapper)
                        {
                            // Init is called again after ending the session so that LoggedIn
                            // reflects the cleared session, and the check below then routes the
                            // user to onboarding or login.
                            _sessionService.EndSession();
                            await _sessionService.Init();
                        }
                    };
                    
                    if (!_sessionService.LoggedIn)
                    {
                        // A first launch of this version, or a user who has never logged in, gets
                        // onboarding; everyone else goes to the login page.
                        if (VersionTracking.IsFirstLaunchForCurrentVersion || !_sessionService.PreviouslyLoggedIn)
                        {
                            await NavigationService.Navigate<OnboardingViewModel>();
                        }
                        else
                        {
                            await NavigationService.Navigate<LoginViewModel>();
                        }
                        
                        return;
                    }

                    // Logged-in users who are offline skip the user-info sync and the version
                    // check and continue straight to ContinueStartup.
                    if (_connectivity.NetworkAccess == NetworkAccess.Internet)
                    {
                        await _patientService.SyncCurrentUserInfo().BenchmarkTask(Log, nameof(_patientService.SyncCurrentUserInfo));    
                    
                        if (_sessionService.IsNotDevelopmentUser())
                        {
                            // The platform name is sent as ToString gives it, except on iOS, where
                            // it is uppercased: "iOS" becomes "IOS".
                            var platform = _deviceInfo.Platform.ToString();
                            if (_deviceInfo.Platform == DevicePlatform.iOS)
                            {
                                platform = platform.ToUpper();
                            }

                            var versionRequest = new VersionControlRequest
                            {
                                Platform = platform,
                                VersionNumber = _appInfo.VersionString
                            };

                            var versionControlResponse = await _versionControlClient.GetCurrentBuildStatus(versionRequest);

                            // NotSupported ends startup here. The mandatory dialog's callback only
                            // opens the browser and never calls ContinueStartup, so the user stays
                            // on this screen.
                            if (versionControlResponse.AppVersionStatus == AppVersionStatus.NotSupported)
                            {
                                MandatoryUpdateAction(versionControlResponse.UpdateUrl);
                                return;
                            }

                            if (versionControlResponse.AppVersionStatus == AppVersionStatus.NotLatest)
                            {
                                // For NotLatest, the first check in a process shows the optional
                                // prompt and returns, and that prompt's callback resumes startup.
                                // Later checks in the same process fall through to ContinueStartup
                                // without prompting.
                                if (!updateAlertHasAppeared)
                                {
                                    updateAlertHasAppeared = true;
                                    OptionalUpdateAction(versionControlResponse.UpdateUrl);
                                    return;
                                }
                            }
                        }
                    }

                    await ContinueStartup();
                })
                .ContinueWith(task =>
                    {
                        Log.LogError(task.Exception?.Flatten(), "Start Task Error");
                    },
                    TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Shared by the main startup path and the optional-update callback, so it must be able to
        /// run from either place.
        /// </summary>
        private async Task ContinueStartup()
        {
            // The database is initialised before any sync writes to it; a failure is rethrown and
            // stops everything after this line.
            await MigrateDb().BenchmarkTask(Log, nameof(MigrateDb));

            if (_connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                // Each sync is awaited in turn in this fixed order and timed through BenchmarkTask
                // under the service method's name.
                await _readerConfigurationService.SyncReaderConfigurations().BenchmarkTask(Log, nameof(_readerConfigurationService.SyncReaderConfigurations));
                await _localisationService.DownloadTranslations().BenchmarkTask(Log, nameof(_localisationService.DownloadTranslations));
                await _batchService.SyncLocalBatches().BenchmarkTask(Log, nameof(_batchService.SyncLocalBatches));
                await _deviceParameterService.SyncDeviceParameters().BenchmarkTask(Log, nameof(_deviceParameterService.SyncDeviceParameters));

                if (_sessionService.IsClinicUser())
                {
                    // Only clinic users keep a local copy of the patient list.
                    await _patientService.SyncLocalPatients().BenchmarkTask(Log, nameof(_patientService.SyncLocalPatients));
                }
            }

            await HandlePolicies();
        }

        private async Task HandlePolicies()
        {
            // Without user data, policy status cannot be read, so the session is ended and the
            // user is sent to login.
            if (_sessionService.UserData is null)
            {
                await _sessionService.EndSessionAndGoToLogin();
                return;
            }

            // For example, EULA accepted but privacy not: offline, the user goes back to login;
            // online, only the privacy page is shown.
            var eulaAccepted = _sessionService.UserData.AppEulaStatus;
            var privacyPolicy = _sessionService.UserData.AppPrivacyStatus;

            // NOTE: If we are logged in but have not agreed to the terms of use or privacy policy and there's
            // no internet connection then there is nothing at all we can do -- go back to the login screen
            if ((!eulaAccepted || !privacyPolicy) && (_connectivity.NetworkAccess != NetworkAccess.Internet))
            {
                await _sessionService.EndSessionAndGoToLogin();
                return;
            }
            
            if (!eulaAccepted)
            {
                var result = await NavigationService
                    .Navigate<EulaViewModel, PolicyParam, PolicyResult>(new PolicyParam
                    {
                        Url = _sessionService.UserData.AppEulaLink
                    });

                // If the page returns no result or the user declines, startup stops here without
                // logging out, so no further routing happens.
                if (result is null or { Accepted: false } )
                    return;
            }
                
            if (!privacyPolicy)
            {
                var result = await NavigationService
                    .Navigate<PrivacyPolicyViewModel, PolicyParam, PolicyResult>(new PolicyParam
                    {
                        Url = _sessionService.UserData.AppPrivacyLink
                    });

                if (result is null or { Accepted: false } )
                    return;
            }

            // Clinic users must pass PIN entry. Other users are asked for notification permission,
            // then either start a test directly in wrapper mode, using WrapperData's test name or
            // an empty one, or go to the dashboard through BufferViewModel.
            if (_sessionService.IsClinicUser())
            {
                await NavigationService.Navigate<PinEntryViewModel>();
            }
            else
            {
                await CheckAndRequestNotificationsPermission();

                if (WrapperData.IsWrapper)
                {
                    await _startTestService.StartTest(new ApplicationResultModel
                    {
                        TestName = WrapperData.IntendedTestType ?? string.Empty
                    });
                }
                else
                {
                    await NavigationService.Navigate<BufferViewModel>();
                }
            }
        }

        private async Task MigrateDb()
        {
            try
            {
                // Errors from initialising the connection factory are logged as critical and then
                // rethrown, so the caller's remaining startup steps do not run.
                await _connectionFactory.Init();
            }
            catch (Exception e)
            {
                Log.LogCritical(e, "DB Migration Failed");
                throw;
            }
        }

        private void MandatoryUpdateAction(string url)
        {
            var title = TextSource.GetText("MandatoryUpdateTitle");
            var message = TextSource.GetText("MandatoryUpdateMsg");
            var confirm = TextSource.GetText("MandatoryUpdateConfirm");

            // Declining, or confirming with an empty or whitespace URL, leaves startup halted,
            // because nothing in this callback resumes it.
            var request = new BaseConfirmAction
            {
                ConfirmCallback =  async (ok) =>
                {
                    if (ok)
                    {
                        if (string.IsNullOrWhiteSpace(url))
                        {
                            Log.LogError("Update URL is empty, aborting mandatory update");
                            return;
                        }

                        await _browser.OpenAsync(url, BrowserLaunchMode.External);
                    }
                },
                Title = title,
                Message = message,
                Confirm = confirm
            };

            // Raised through the main thread because RunAppStartup calls this from a background
            // task while the interaction drives UI.
            _mainThread.BeginInvokeOnMainThread(() => _mandatoryUpdateInteraction.Raise(request));
        }

        private void OptionalUpdateAction(string url)
        {
            var title = TextSource.GetText("NotLatestVersionTitle");
            var message = TextSource.GetText("NotLatestVersionMessage");
            var confirm = TextSource.GetText("NotLatestVersionConfirm");
            var cancel = TextSource.GetText("NotLatestVersionCancel");

            // An empty URL is only logged; startup still resumes below, just as it does when the
            // user cancels.
            var request = new BaseConfirmAction
            {
                ConfirmCallback = async (ok) =>
                {
                    if (ok)
                    {
                        if (string.IsNullOrWhiteSpace(url))
                        {
                            Log.LogError("Update URL is empty, aborting optional update");
                        }
                        else
                        {
                            await _browser.OpenAsync(url, BrowserLaunchMode.External);
                        }
                    }

                    // Both the confirm and cancel paths reach this point; startup resumes on a background
                    // thread and its errors are logged here because this callback has no caller
                    // that observes them.
                    try
                    {
                        await Task.Run(async () => await ContinueStartup());
                    }
                    catch (Exception e)
                    {
                        Log.LogError(e, "ContinueStartup Post Version Error");
                    }
                },
                Title = title,
                Message = message,
                Confirm = confirm,
                Cancel = cancel
            };
            
            // Raised on the main thread for the same reason as the mandatory prompt.
            _mainThread.BeginInvokeOnMainThread(() => _optionalUpdateInteraction.Raise(request));
        }
        
        /// <summary>
        /// Runs on the main thread so the system permission dialog can show. Any status other than
        /// Granted leads to a request, so a user who refused is asked again on each startup that
        /// reaches this point.
        /// </summary>
        private async Task CheckAndRequestNotificationsPermission() =>
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                var status = await _postNotificationsPermission.CheckStatusAsync();
            
                if (status == PermissionStatus.Granted)
                    return;
            
                await _postNotificationsPermission.RequestAsync();
            });
    }
}
