// Stand-in for MvvmCross and MvvmCross.Forms on Android (not served): the setup of a Forms app
// (the Forms application, the views container and the presenters, made in the first-chance
// registrations), the process-wide setup singleton that runs the setup once, and the current top
// activity.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using MvvmCross.Core;
using MvvmCross.Forms.Platforms.Android.Presenters;
using MvvmCross.Forms.Presenters;
using MvvmCross.IoC;
using MvvmCross.Platforms.Android;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;
using MvvmCross.Views;
using Xamarin.Forms;

namespace MvvmCross.Core
{
    /// <summary>Told when the setup has run, e.g. by the splash screen.</summary>
    public interface IMvxSetupMonitor
    {
        Task InitializationComplete();
    }
}

namespace MvvmCross.Platforms.Android
{
    public interface IMvxAndroidCurrentTopActivity
    {
        /// <summary>The activity on top, or null when none is shown.</summary>
        Activity Activity { get; }
    }

    /// <summary>The top of the back stack that the activity host keeps.</summary>
    public class MvxLifecycleMonitorCurrentTopActivity : IMvxAndroidCurrentTopActivity
    {
        public Activity Activity => ActivityHost.Top;
    }
}

namespace MvvmCross.Platforms.Android.Core
{
    /// <summary>
    /// Makes the app's setup once per process (the type the splash screen registered, else the one
    /// setup class of the loaded assemblies) and runs it once, on the first thread that asks; other
    /// threads wait for it.
    /// </summary>
    public class MvxAndroidSetupSingleton
    {
        private static readonly object InstanceLock = new object();
        private static MvxAndroidSetupSingleton _instance;
        private static Type _setupType;
        private static int _appStarted;

        private readonly object _initializeLock = new object();
        private bool _initialized;
        private bool _initializing;

        protected MvxAndroidSetupSingleton()
        {
        }

        /// <summary>The app's setup.</summary>
        public MvxSetup Setup { get; private set; }

        public bool IsInitialized
        {
            get
            {
                lock (_initializeLock)
                    return _initialized;
            }
        }

        /// <summary>The setup class to make; the splash screen registers it.</summary>
        public static void RegisterSetupType<TMvxSetup>() where TMvxSetup : MvxSetup, new()
        {
            lock (InstanceLock)
                _setupType = typeof(TMvxSetup);
        }

        public static MvxAndroidSetupSingleton EnsureSingletonAvailable(Context applicationContext)
        {
            lock (InstanceLock)
            {
                if (_instance == null)
                {
                    var instance = new MvxAndroidSetupSingleton();
                    instance.CreateSetup(applicationContext);
                    _instance = instance;
                }
                return _instance;
            }
        }

        /// <summary>Runs the setup unless it has run; blocks while another thread runs it.</summary>
        public virtual void EnsureInitialized()
        {
            lock (_initializeLock)
            {
                if (_initialized)
                    return;
                if (_initializing)
                    throw new InvalidOperationException("The setup was asked for while it runs on this thread");
                _initializing = true;
                try
                {
                    Setup.Initialize();
                    _initialized = true;
                }
                finally
                {
                    _initializing = false;
                }
            }
        }

        /// <summary>Runs the setup unless it has run, then tells the monitor.</summary>
        public virtual void InitializeAndMonitor(IMvxSetupMonitor setupMonitor)
        {
            EnsureInitialized();
            var told = setupMonitor?.InitializationComplete();
            if (told != null && told.IsCompleted)
                told.GetAwaiter().GetResult();
        }

        /// <summary>True for the first caller only: the app start runs once per process.</summary>
        internal static bool TryStartApp() => System.Threading.Interlocked.Exchange(ref _appStarted, 1) == 0;

        private void CreateSetup(Context applicationContext)
        {
            var type = _setupType ?? FindSetupType(applicationContext);
            Setup = (MvxSetup)Activator.CreateInstance(type);
            (Setup as MvvmCross.Forms.Platforms.Android.Core.MvxFormsAndroidSetup)?.PlatformInitialize(applicationContext);
        }

        /// <summary>The one Forms Android setup class of the context's assembly, else of the loaded assemblies.</summary>
        private static Type FindSetupType(Context context)
        {
            bool IsSetup(Type t) => !t.IsAbstract && !t.ContainsGenericParameters &&
                                    typeof(MvvmCross.Forms.Platforms.Android.Core.MvxFormsAndroidSetup).IsAssignableFrom(t);

            var own = SafeTypes(context.GetType().Assembly).Where(IsSetup).ToList();
            if (own.Count == 1)
                return own[0];
            var all = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(SafeTypes).Where(IsSetup).Distinct().ToList();
            if (all.Count == 1)
                return all[0];
            throw new InvalidOperationException(all.Count == 0
                ? "No setup class was registered or found"
                : "More than one setup class was found: " + string.Join(", ", all.Select(t => t.FullName)));
        }

        private static IEnumerable<Type> SafeTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }
    }
}

namespace MvvmCross.Forms.Platforms.Android.Core
{
    /// <summary>
    /// The setup of a Forms app on Android. Its first-chance registrations make the Forms
    /// application (Forms.Init first, when no activity has done it), the views container over the
    /// view assemblies, the platform presenter (IMvxViewPresenter, IMvxFormsViewPresenter) and the
    /// page presenter (CreateFormsPagePresenter), and the current top activity.
    /// </summary>
    public abstract class MvxFormsAndroidSetup : MvxSetup
    {
        private Context _applicationContext;
        private Xamarin.Forms.Application _formsApplication;

        public Context ApplicationContext => _applicationContext ?? global::Android.App.Application.Context;

        /// <summary>The assembly of the app's setup: its activities and renderers.</summary>
        public virtual Assembly ExecutableAssembly => GetType().Assembly;

        public virtual void PlatformInitialize(Context applicationContext)
        {
            _applicationContext = applicationContext;
        }

        public virtual Xamarin.Forms.Application FormsApplication
        {
            get
            {
                if (!Xamarin.Forms.Forms.IsInitialized)
                    Xamarin.Forms.Forms.Init(ApplicationContext, null, ExecutableAssembly);
                if (_formsApplication == null)
                    _formsApplication = CreateFormsApplication();
                if (Xamarin.Forms.Application.Current != _formsApplication)
                    Xamarin.Forms.Application.Current = _formsApplication;
                return _formsApplication;
            }
        }

        /// <summary>Where the views are: the setup's assembly and the Forms application's.</summary>
        public virtual IEnumerable<Assembly> GetViewAssemblies() => new[] { ExecutableAssembly }.Distinct();

        protected abstract Xamarin.Forms.Application CreateFormsApplication();

        protected override void InitializeFirstChance(IMvxIoCProvider iocProvider)
        {
            iocProvider.RegisterSingleton<IMvxAndroidCurrentTopActivity>(new MvxLifecycleMonitorCurrentTopActivity());
            iocProvider.RegisterSingleton<IMvxViewsContainer>(new MvxViewsContainer(GetViewAssemblies()));
            var presenter = CreateViewPresenter();
            iocProvider.RegisterSingleton<IMvxViewPresenter>(presenter);
            base.InitializeFirstChance(iocProvider);
        }

        protected virtual IMvxFormsViewPresenter CreateViewPresenter()
        {
            var presenter = new MvxFormsAndroidViewPresenter(GetViewAssemblies(), FormsApplication);
            Mvx.IoCProvider.RegisterSingleton<IMvxFormsViewPresenter>(presenter);
            var pagePresenter = CreateFormsPagePresenter(presenter);
            pagePresenter.PlatformFormsViewPresenter = presenter;
            presenter.FormsPagePresenter = pagePresenter;
            return presenter;
        }

        protected virtual IMvxFormsPagePresenter CreateFormsPagePresenter(IMvxFormsViewPresenter viewPresenter)
        {
            var pagePresenter = new MvxFormsPagePresenter(viewPresenter);
            Mvx.IoCProvider.RegisterSingleton<IMvxFormsPagePresenter>(pagePresenter);
            return pagePresenter;
        }
    }

    public abstract class MvxFormsAndroidSetup<TApplication, TFormsApplication> : MvxFormsAndroidSetup
        where TApplication : class, IMvxApplication, new()
        where TFormsApplication : Xamarin.Forms.Application, new()
    {
        public override IEnumerable<Assembly> GetViewAssemblies() =>
            base.GetViewAssemblies().Concat(new[] { typeof(TFormsApplication).Assembly }).Distinct();

        protected override Xamarin.Forms.Application CreateFormsApplication() => new TFormsApplication();

        protected override IMvxApplication CreateApp() => new TApplication();
    }
}

namespace MvvmCross.Forms.Platforms.Android.Presenters
{
    /// <summary>
    /// The presenter that the navigation service calls: it hands each request to the Forms page
    /// presenter on the main thread, as MvvmCross's view dispatcher does.
    /// </summary>
    public class MvxFormsAndroidViewPresenter : IMvxFormsViewPresenter
    {
        public MvxFormsAndroidViewPresenter(IEnumerable<Assembly> androidViewAssemblies, Xamarin.Forms.Application formsApplication)
        {
            AndroidViewAssemblies = androidViewAssemblies.ToArray();
            FormsApplication = formsApplication;
        }

        public IReadOnlyList<Assembly> AndroidViewAssemblies { get; }

        public Xamarin.Forms.Application FormsApplication { get; set; }

        public IMvxFormsPagePresenter FormsPagePresenter { get; set; }

        /// <summary>The activity that hosts Forms is the one the splash screen starts; nothing to show here.</summary>
        public virtual bool ShowPlatformHost(Type hostViewModel = null) => true;

        public Task<bool> Show(IMvxViewModel viewModel) => OnMainThread(() => FormsPagePresenter.Show(viewModel));

        public Task<bool> Close(IMvxViewModel viewModel) => OnMainThread(() => FormsPagePresenter.Close(viewModel));

        public Task<bool> ChangePresentation(MvxPresentationHint hint) => OnMainThread(() => FormsPagePresenter.ChangePresentation(hint));

        /// <summary>At once on the main thread, else posted to it.</summary>
        private static Task<bool> OnMainThread(Func<Task<bool>> presentation) =>
            Device.IsInvokeRequired ? Device.InvokeOnMainThreadAsync(presentation) : presentation();
    }
}
