// Stand-in for MvvmCross (not served): the start sequence of an MvvmCross app. IoC first, then
// logging, the first-chance registrations, the plugins, and the app's own Initialize.
using Microsoft.Extensions.Logging;
using MvvmCross.IoC;
using MvvmCross.Navigation;
using MvvmCross.Plugin;
using MvvmCross.ViewModels;

namespace MvvmCross.Core
{
    public abstract class MvxSetup
    {
        /// <summary>Runs the whole sequence; the app start is then resolvable as IMvxAppStart.</summary>
        public virtual void Initialize()
        {
            var iocProvider = InitializeIoC();

            var logFactory = CreateLogFactory();
            var logProvider = CreateLogProvider();
            if (logProvider != null)
                logFactory.AddProvider(logProvider);
            iocProvider.RegisterSingleton<ILoggerFactory>(logFactory);
            iocProvider.RegisterSingleton<ILoggerProvider>(logProvider);
            iocProvider.RegisterType(typeof(ILogger<>), typeof(Logger<>));

            InitializeFirstChance(iocProvider);

            var pluginManager = new MvxPluginManager();
            iocProvider.RegisterSingleton<IMvxPluginManager>(pluginManager);
            LoadPlugins(pluginManager);

            var app = CreateApp();
            iocProvider.RegisterSingleton<IMvxApplication>(app);
            app.Initialize();

            InitializeLastChance(iocProvider);
        }

        protected virtual IMvxIoCProvider InitializeIoC()
        {
            var iocProvider = MvxIoCProvider.Initialize();
            iocProvider.RegisterSingleton<IMvxNavigationService>(new MvxNavigationService(iocProvider));
            return iocProvider;
        }

        protected abstract ILoggerProvider CreateLogProvider();

        protected abstract ILoggerFactory CreateLogFactory();

        protected virtual void InitializeFirstChance(IMvxIoCProvider iocProvider)
        {
        }

        /// <summary>
        /// This stub's body is empty, so no plugins are loaded. MvvmCross's default instead finds
        /// the classes marked with MvxPlugin in the plugin assemblies and loads them through the
        /// plugin manager.
        /// </summary>
        public virtual void LoadPlugins(IMvxPluginManager pluginManager)
        {
        }

        protected abstract IMvxApplication CreateApp();

        protected virtual void InitializeLastChance(IMvxIoCProvider iocProvider)
        {
        }
    }

    public abstract class MvxSetup<TApplication> : MvxSetup where TApplication : class, IMvxApplication, new()
    {
        protected override IMvxApplication CreateApp() => new TApplication();
    }
}
