/*
 * Sets up the app's dependency container and startup screen. It registers the JSON text provider,
 * builds configuration from the embedded files chosen in Setup.ConfigureCoreProject, and registers
 * domain services, SQLite repositories and configuration objects in the MvvmCross container. A
 * Microsoft ServiceCollection is then filled with logging, a few Mvx-resolved singletons, HTTP
 * policies and typed HTTP clients, and mapped into Mvx. The order matters: configuration must be
 * built before its sections are read, and Mvx registrations must exist before they are resolved
 * into the collection.
 */
using Ralvolix.Core.Data;
using Ralvolix.Core.Extensions;
using Ralvolix.Core.Interfaces;
using Ralvolix.Core.Localisation;
using Ralvolix.Core.Services;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using MvvmCross;
using MvvmCross.IoC;
using MvvmCross.Plugin.JsonLocalization;
using MvvmCross.ViewModels;
using DalvoVio.Core;
using DalvoVio.Imaging.Interfaces;
using DalvoVio.ResultHandler;
using Serilog;
using System;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;
using Ralvolix.Core.Models;
using Ralvolix.Core.ApiServices.Services;
using Ralvolix.Core.ApiServices.Interfaces;
using Ralvolix.Core.ApiServices.Options;

namespace Ralvolix.Core
{
    public class App : MvxApplication
    {
        protected Microsoft.Extensions.Logging.ILogger SetupLog { get; private set; }

        public override void Initialize()
        {
            var iocProvider = Mvx.IoCProvider;
            var jsonTextLoader = new FileTextProvider(true);
            var builder = new SoltenorTextProviderBuilder("Ralvolix.Core", "Resources.Lang", jsonTextLoader, jsonTextLoader);
            // Both the builder and its TextProvider are registered, so consumers can resolve
            // either one.
            iocProvider.RegisterSingleton<IMvxTextProviderBuilder>(builder);
            iocProvider.RegisterSingleton(builder.TextProvider);

            // Built once; its sections feed TestFlowConfigurations, Policies, each client's
            // options and TimerConfiguration below.
            var configurationRoot = Setup.ConfigureCoreProject(new ConfigurationBuilder()).Build();

            iocProvider.RegisterType<IReaderResult, ApplicationResultModel>();
            // GetType() returns the runtime type, so a subclass of App would report its own
            // assembly here, not this one.
            iocProvider.RegisterSingleton<ISoltenorCoreAssembly>(new Func<ISoltenorCoreAssembly>(() => new SoltenorCoreAssembly { Assembly = GetType().Assembly }));

            iocProvider.LazyConstructAndRegisterSingleton<ISessionService, SessionService>();
            // Added as an implementation rather than registered as a singleton, so more than one
            // IInterpreterAgent can sit side by side.
            iocProvider.LazyConstructAndAddImplementation<IInterpreterAgent, CalprotectinInterpreterAgent>();

            iocProvider.LazyConstructAndRegisterSingleton<IReaderService, ReaderService>();
            iocProvider.LazyConstructAndRegisterSingleton<IBatchService, BatchService>();
            iocProvider.LazyConstructAndRegisterSingleton<IPatientService, PatientService>();
            iocProvider.LazyConstructAndRegisterSingleton<IDeviceSupportedService, DeviceSupportedService>();
            iocProvider.LazyConstructAndRegisterSingleton<ICalendarService, CalendarService>();
            iocProvider.LazyConstructAndRegisterSingleton<IRestoreFlowService, RestoreFlowService>();
            iocProvider.LazyConstructAndRegisterSingleton<IStartTestService, StartTestService>();
            iocProvider.LazyConstructAndRegisterSingleton<IWrapperHelperService, WrapperHelperService>();
            iocProvider.LazyConstructAndRegisterSingleton<IResultService, ResultService>();
            iocProvider.LazyConstructAndRegisterSingleton<IDeviceParameterService, DeviceParameterService>();
            iocProvider.LazyConstructAndRegisterSingleton<ILocalisationService, LocalisationService>();
            // Qualified with Services. to pick that namespace's interface among the imported
            // namespaces.
            iocProvider.LazyConstructAndRegisterSingleton<Services.IReaderConfigurationService, ReaderConfigurationService>();


            // Register Loader for Image Interpreter
            iocProvider.LazyConstructAndRegisterSingleton<IPMFInfoLoaderService, Ralvolix.Core.Services.LocalPMFInfoLoader>();

            // ConfigurationBinder.Get returns null when the section is missing, and that null
            // would be what gets registered.
            var testflowConfig = configurationRoot.GetSection("TestFlowConfigurations").Get<TestFlowConfigurations>();
            iocProvider.RegisterSingleton<TestFlowConfigurations>(testflowConfig);

            iocProvider.LazyConstructAndRegisterSingleton<ISqliteConnectionFactory, SqliteConnectionFactory>();
            iocProvider.LazyConstructAndRegisterSingleton<IRepository<ApplicationResultModel>, Repository<ApplicationResultModel>>();
            iocProvider.LazyConstructAndRegisterSingleton<IRepository<Batch>, Repository<Batch>>();
            iocProvider.LazyConstructAndRegisterSingleton<IRepository<Patient>, Repository<Patient>>();
            iocProvider.LazyConstructAndRegisterSingleton<IRepository<PersonalNote>, Repository<PersonalNote>>();

            //REGISTER SERVICECOLLECTION

            var services = new ServiceCollection();

            // Logging goes into the collection first, using the logger factory already held by
            // Mvx.
            InitializeLogging(services, iocProvider);

            // Resolving here constructs SessionService and the platform services straight away, so
            // everything they depend on must already be registered above.
            services.AddSingleton(iocProvider.Resolve<ISessionService>());
            services.AddSingleton(iocProvider.Resolve<ISecureStorage>());
            services.AddSingleton(iocProvider.Resolve<IDeviceInfo>());
            services.AddSingleton(iocProvider.Resolve<IAppInfo>());
            // Transient, so every client pipeline that uses the handler gets its own instance.
            services.AddTransient<AuthenticationDelegatingHandler>();

            services.AddPolicies(configurationRoot.GetSection("Policies"));
            // This group binds each client's options from its own configuration section and passes
            // false as the flag.
            services.AddSoltenorHttpClient<IAuthenticationClient, AuthenticationClient, AuthenticationClientOptions>(configurationRoot.GetSection("AuthenticationClient"), false)
                .AddSoltenorHttpClient<IReaderConfigurationClient, ReaderConfigurationClient, ReaderConfigurationClientOptions>(configurationRoot.GetSection("ReaderConfigurationClient"), false)
                .AddSoltenorHttpClient<IWhiteListClient, WhiteListClient, WhiteListClientOptions>(configurationRoot.GetSection("WhiteListClient"), false)
                .AddSoltenorHttpClient<IGlobalLoginClient, GlobalLoginClient, GlobalLoginClientOptions>(configurationRoot.GetSection("GlobalLoginClient"), false)
                .AddSoltenorHttpClient<IVersionControlClient, VersionControlClient>(false);

            // This group takes no options section and passes true as the flag.
            services.AddSoltenorHttpClient<ILocalisationClient, LocalisationClient>(true)
                .AddSoltenorHttpClient<IBatchClient, BatchClient>(true)
                .AddSoltenorHttpClient<IUserClient, UserClient>(true)
                .AddSoltenorHttpClient<IResultClient, ResultClient>(true)
                .AddSoltenorHttpClient<IDeviceParameterClient, DeviceParameterClient>(true);

            var timerConfig = configurationRoot.GetSection(TimerConfiguration.Key).Get<TimerConfiguration>();
            iocProvider.RegisterSingleton(timerConfig);

            // Comes after every services.Add call, so the mapping sees the complete collection.
            services.MapServiceCollectionToMvx();
            // Track must run before IsFirstLaunchEver is read, or that flag is not yet set.
            VersionTracking.Track();

            if (VersionTracking.IsFirstLaunchEver)
            {
                // Clears any values left in secure storage from before this first launch.
                SecureStorage.RemoveAll();
            }

            // Last step, so the startup view model only runs once everything above is registered.
            RegisterAppStart<ViewModels.Startup.StartupViewModel>();
        }

        private void InitializeLogging(ServiceCollection services, IMvxIoCProvider ioCProvider)
        {
            services.AddSingleton(ioCProvider.Resolve<ILoggerProvider>());
            services.AddSingleton(ioCProvider.Resolve<ILoggerFactory>());
            services.AddLogging(loggingBuilder => loggingBuilder.AddSerilog());
            // Logger with category App, kept in SetupLog for use during setup.
            SetupLog = ioCProvider.Resolve<ILoggerFactory>().CreateLogger<App>();
        }
    }
}
