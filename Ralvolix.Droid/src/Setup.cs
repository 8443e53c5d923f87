/*
 * MvvmCross Forms Android setup linking the Core and UI apps. It loads six plugins after the base
 * ones and sends Microsoft logging through Serilog to the Android log. It registers one shared
 * HttpMessageHandler, lazily registers the platform implementations of the app's service
 * interfaces, and supplies a custom page presenter. MvvmCross calls these overrides during
 * startup, so the registrations here decide what shared code can resolve.
 */
using Ralvolix.Droid.Constants;
using Ralvolix.Core.Interfaces;
using Ralvolix.Droid.Services;
using Microsoft.Extensions.Logging;
using MvvmCross.Forms.Platforms.Android.Core;
using MvvmCross.IoC;
using Serilog;
using Serilog.Extensions.Logging;
using Mvx = MvvmCross.Mvx;
using Ralvolix.UI.Services;
using Ralvolix.Core.Services;
using DalvoVio.ResultHandler;
using System.Net.Http;

namespace Ralvolix.Droid
{
    public class Setup : MvxFormsAndroidSetup<Core.App, UI.App>
    {
        public override void LoadPlugins(MvvmCross.Plugin.IMvxPluginManager pluginManager)
        {
            base.LoadPlugins(pluginManager);

            pluginManager.EnsurePluginLoaded<DalvoVio.Essentials.Plugin>();
            pluginManager.EnsurePluginLoaded<DalvoVio.PMFAnalyser.Platforms.Android.Plugin>();
            pluginManager.EnsurePluginLoaded<DalvoVio.PMFImageCapture.Platforms.Android.Plugin>();
            pluginManager.EnsurePluginLoaded<DalvoVio.ResultHandler.Plugin>();
            pluginManager.EnsurePluginLoaded<DalvoVio.Interpreter.Plugin>();
            pluginManager.EnsurePluginLoaded<DalvoVio.PMFDetector.Platforms.Android.Plugin>();
        }

        protected override ILoggerProvider CreateLogProvider()
        {
            return new SerilogLoggerProvider();
        }

        protected override ILoggerFactory CreateLogFactory()
        {
            // Log.Logger must be assigned before the factory is returned, because a
            // SerilogLoggerFactory built without a logger writes through the static Log.Logger.
            // MinimumLevel.Error drops warnings, so the haptic service's LogWarning calls never
            // reach the Android log.
            Log.Logger = new LoggerConfiguration()
                .MinimumLevel.Error()
                .WriteTo.AndroidLog()
                .CreateLogger();

            return new SerilogLoggerFactory();
        }

        protected override IMvxIoCProvider InitializeIoC()
        {
            var iocProvider = base.InitializeIoC();
            // The factory runs on first resolve, and later resolves return that same handler
            // instance.
            iocProvider.RegisterSingleton<HttpMessageHandler>(() => new SoltenorAndroidClientHandler());
            return iocProvider;
        }

        protected override void InitializeFirstChance(IMvxIoCProvider iocProvider)
        {
            base.InitializeFirstChance(iocProvider);

            // Each lazy registration builds its implementation on first resolve and injects
            // constructor dependencies. HapticFeedbackService gets its logger and top-activity
            // tracker this way.
            iocProvider.LazyConstructAndRegisterSingleton<IPMFInfoLoaderService, LocalPMFInfoLoader>();

            //Interfaces
            iocProvider.LazyConstructAndRegisterSingleton<ISaveEventService, SaveEventService>();
            iocProvider.LazyConstructAndRegisterSingleton<IWrapperPlatformService, WrapperPlatformService>();
            iocProvider.LazyConstructAndRegisterSingleton<INotificationService, NotificationService>();
            iocProvider.LazyConstructAndRegisterSingleton<IHapticFeedback, HapticFeedbackService>();
            iocProvider.LazyConstructAndRegisterSingleton<IPostNotificationsPermission, PostNotificationsPermission>();
        }
        protected override MvvmCross.Forms.Presenters.IMvxFormsPagePresenter CreateFormsPagePresenter(MvvmCross.Forms.Presenters.IMvxFormsViewPresenter viewPresenter)
        {
            // The presenter is both returned and registered, so anything resolving
            // IMvxFormsPagePresenter gets this same instance.
            var presenter = new SoltenorFormsPagePresenter(viewPresenter);
            Mvx.IoCProvider.RegisterSingleton<MvvmCross.Forms.Presenters.IMvxFormsPagePresenter>(presenter);
            return presenter;
        }
    }
}
