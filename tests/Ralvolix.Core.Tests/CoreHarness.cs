/*
 * Builds a test copy of Core on MvvmCross setup. Start fixes the UI culture and the app-data
 * folder, runs Initialize, and then registers a RecordingPresenter so that navigation is recorded
 * rather than drawn. During initialization the overrides replace phone-only services with stubs,
 * load the plugins and silence logging. SignIn and StoredResult drive the app through resolved
 * services. StoredResult needs a signed-in session, so SignIn must come first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using MvvmCross;
using MvvmCross.Core;
using MvvmCross.IoC;
using MvvmCross.Navigation;
using MvvmCross.Plugin;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;
using Portal;
using DalvoVio.Imaging.Models;
using Ralvolix.Core.Data;
using Ralvolix.Core.Enums;
using Ralvolix.Core.Interfaces;
using Ralvolix.Core.Models;
using Ralvolix.Core.ViewModels.Login;
using Xamarin.Essentials;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ralvolix.Core.Tests
{
    /// <summary>
    /// Starts Core the way the Android setup does, with the platform services that only the
    /// phone has replaced by ones that do nothing, and a presenter that records what is shown.
    /// </summary>
    public class CoreHarness : MvxSetup<App>
    {
        /// <summary>
        /// SignIn finds the login screen by reading what this presenter recorded.
        /// </summary>
        public RecordingPresenter Presenter { get; } = new RecordingPresenter();

        /// <summary>The phone's language is English unless a test picks another.</summary>
        public static CoreHarness Start(string appData = null, string language = "en")
        {
            // Setting the default culture as well as the current one also covers threads that have
            // not set their own culture.
            CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.CurrentUICulture = new CultureInfo(language);
            // A new folder is used for each start unless the caller passes one, which lets a test
            // start again over data an earlier harness left.
            Environment.SetEnvironmentVariable("ESSENTIALS_APPDATA", appData ?? Path.Combine(Path.GetTempPath(), "ralvolix-core-tests-" + Guid.NewGuid()));
            var harness = new CoreHarness();
            harness.Initialize();
            // This is registered after Initialize, so later resolutions of the presenter return
            // this recorder.
            Mvx.IoCProvider.RegisterSingleton<IMvxViewPresenter>(harness.Presenter);
            return harness;
        }

        public T Resolve<T>() where T : class => Mvx.IoCProvider.Resolve<T>();

        protected override IMvxIoCProvider InitializeIoC()
        {
            var iocProvider = base.InitializeIoC();
            // The factory runs on the first resolve, and the same handler is reused after that.
            iocProvider.RegisterSingleton<HttpMessageHandler>(() => new HttpClientHandler());
            return iocProvider;
        }

        /// <summary>
        /// Logs are dropped: the provider is the null one, and the factory has no providers of its
        /// own.
        /// </summary>
        protected override ILoggerProvider CreateLogProvider() => NullLoggerProvider.Instance;

        protected override ILoggerFactory CreateLogFactory() => new LoggerFactory();

        protected override void InitializeFirstChance(IMvxIoCProvider iocProvider)
        {
            // Each phone-only service gets its own NoPlatform instance.
            iocProvider.RegisterSingleton<INotificationService>(new NoPlatform());
            iocProvider.RegisterSingleton<IWrapperPlatformService>(new NoPlatform());
            iocProvider.RegisterSingleton<IPostNotificationsPermission>(new NoPlatform());
            iocProvider.RegisterSingleton<IHapticFeedback>(new NoPlatform());
            iocProvider.RegisterSingleton<ISaveEventService>(new NoPlatform());
        }

        public override void LoadPlugins(IMvxPluginManager pluginManager)
        {
            pluginManager.EnsurePluginLoaded<DalvoVio.Essentials.Plugin>();
            pluginManager.EnsurePluginLoaded<DalvoVio.PMFAnalyser.Platforms.Android.Plugin>();
            pluginManager.EnsurePluginLoaded<DalvoVio.PMFImageCapture.Platforms.Android.Plugin>();
            pluginManager.EnsurePluginLoaded<DalvoVio.ResultHandler.Plugin>();
            pluginManager.EnsurePluginLoaded<DalvoVio.Interpreter.Plugin>();
            pluginManager.EnsurePluginLoaded<DalvoVio.PMFDetector.Platforms.Android.Plugin>();
        }

        /// <summary>
        /// Signs in through the login screen as a user types it, after the session has been read
        /// as the start-up screen reads it.
        /// </summary>
        public async Task<LoginViewModel> SignIn(string username, string password)
        {
            // The session is read first, as the start-up screen does, so the login screen sees its
            // current state.
            await Resolve<ISessionService>().Init();
            await Resolve<IMvxNavigationService>().Navigate<LoginViewModel>();
            // Navigation passes through the RecordingPresenter, so its newest LoginViewModel is
            // the one just shown.
            var login = Presenter.Last<LoginViewModel>();
            login.Username.Value = username;
            login.Password.Value = password;
            await login.LoginCommand.ExecuteAsync();
            return login;
        }

        /// <summary>A result as the capture screen stores it before the detail screen.</summary>
        public async Task<ApplicationResultModel> StoredResult(string notes = null, DateTime? timestamp = null)
        {
            // The user and the patient both take the session user's id, so this needs a signed-in
            // session.
            var user = Resolve<ISessionService>().UserData;
            // The value 65.13 is below the moderate threshold of 80, which matches the Normal
            // status. The batch is looked up through the batch service by its code.
            var result = new ApplicationResultModel
            {
                UserId = user.Id,
                PatientId = user.Id,
                TestName = "CALE",
                TestTypeId = 1,
                Notes = notes,
                Timestamp = timestamp ?? DateTime.UtcNow,
                Platform = "Android",
                Batch = await Resolve<IBatchService>().GetBatch("CALE_B1001"),
                PatientParameters = new PatientParameters { ModerateThreshold = 80, HighThreshold = 200 },
                CalprotectinValue = 65.13,
                CalprotectinStatus = CalprotectinStatus.Normal,
                ErrorCode = 100,
                AnalysisModel = new AnalysisModel
                {
                    IsAnalysisOk = true,
                    TestStrips = new List<TestStrip> { new TestStrip { CLine = new CLine { CScore = 40 }, Lines = new List<TLine> { new TLine { TCRatio = 0.5 } } } }
                }
            };
            await Resolve<IRepository<ApplicationResultModel>>().InsertAsync(result);
            return result;
        }

        /// <summary>
        /// Answers every platform call with success: the calendar reports Added, both permission
        /// calls report Granted, and the other calls do nothing.
        /// </summary>
        private class NoPlatform : INotificationService, IWrapperPlatformService, IPostNotificationsPermission, IHapticFeedback, ISaveEventService
        {
            public Task<ECalendar> AddEventToCalendar(CalendarEvent calendarEvent) => Task.FromResult(ECalendar.Added);

            public void Click()
            {
            }

            public void Success()
            {
            }

            public void Error()
            {
            }

            public void CancelAllNotifications()
            {
            }

            public void ScheduleNotification(string title, string message, DateTime when)
            {
            }

            public void ReturnToWrapper(bool uploaded, EWrapperError wrapperError)
            {
            }

            public Task<PermissionStatus> CheckStatusAsync() => Task.FromResult(PermissionStatus.Granted);

            public Task<PermissionStatus> RequestAsync() => Task.FromResult(PermissionStatus.Granted);
        }
    }

    /// <summary>
    /// Shown only ever grows: Show appends each view model, while Close and ChangePresentation
    /// report success and change nothing.
    /// </summary>
    public class RecordingPresenter : IMvxViewPresenter
    {
        public List<IMvxViewModel> Shown { get; } = new List<IMvxViewModel>();

        /// <summary>
        /// Returns the most recently recorded view model of type T. Enumerable.Last throws
        /// InvalidOperationException when there is none.
        /// </summary>
        public T Last<T>() => Shown.OfType<T>().Last();

        public Task<bool> Show(IMvxViewModel viewModel)
        {
            Shown.Add(viewModel);
            return Task.FromResult(true);
        }

        public Task<bool> Close(IMvxViewModel viewModel) => Task.FromResult(true);

        public Task<bool> ChangePresentation(MvxPresentationHint hint) => Task.FromResult(true);
    }
}
