// Stand-in for MvvmCross and MvvmCross.Forms on Android (not served): the activities of a Forms app.
// The splash screen runs the setup and then starts the app (RunAppStartAsync); the Forms activity
// loads its own view model, starts the app start once (which shows the first page through the
// presenter) and loads the Forms application, whose pages it then shows.
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using MvvmCross.Base;
using MvvmCross.Core;
using MvvmCross.Forms.Presenters;
using MvvmCross.Platforms.Android.Core;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.Platforms.Android.Views.Base;
using MvvmCross.ViewModels;
using Xamarin.Forms.Platform.Android;

namespace MvvmCross.Platforms.Android.Views.Base
{
    /// <summary>An activity that raises an event for each step of its lifecycle.</summary>
    public interface IMvxEventSourceActivity
    {
        event EventHandler<MvxValueEventArgs<Bundle>> CreateWillBeCalled;
        event EventHandler<MvxValueEventArgs<Bundle>> CreateCalled;
        event EventHandler<MvxValueEventArgs<Intent>> NewIntentCalled;
        event EventHandler StartCalled;
        event EventHandler RestartCalled;
        event EventHandler ResumeCalled;
        event EventHandler PauseCalled;
        event EventHandler StopCalled;
        event EventHandler DestroyCalled;
    }
}

namespace MvvmCross.Platforms.Android.Views
{
    /// <summary>An activity that is the view of a view model.</summary>
    public interface IMvxAndroidView
    {
        IMvxViewModel ViewModel { get; set; }

        /// <summary>The view model type the activity loads, or null.</summary>
        Type ViewModelType { get; }

        bool IsFinishing { get; }
    }

    public static class MvxActivityViewExtensions
    {
        /// <summary>
        /// Ties the activity's view model to its lifecycle: it is made when the activity is created
        /// (through the IoC, prepared and initialised), and hears ViewAppearing on start,
        /// ViewAppeared on resume, ViewDisappearing on pause, ViewDisappeared on stop and
        /// ViewDestroy on destroy.
        /// </summary>
        public static void AddEventListeners(this IMvxEventSourceActivity activity)
        {
            if (!(activity is IMvxAndroidView view))
                return;
            activity.CreateCalled += (_, __) => LoadViewModel(view);
            activity.StartCalled += (_, __) => view.ViewModel?.ViewAppearing();
            activity.ResumeCalled += (_, __) => view.ViewModel?.ViewAppeared();
            activity.PauseCalled += (_, __) => view.ViewModel?.ViewDisappearing();
            activity.StopCalled += (_, __) => view.ViewModel?.ViewDisappeared();
            activity.DestroyCalled += (_, __) => view.ViewModel?.ViewDestroy(view.IsFinishing);
        }

        private static void LoadViewModel(IMvxAndroidView view)
        {
            if (view.ViewModel != null || view.ViewModelType == null)
                return;
            var viewModel = (IMvxViewModel)Mvx.IoCProvider.IoCConstruct(view.ViewModelType);
            viewModel.Prepare();
            var initialize = viewModel.Initialize();
            initialize.ContinueWith(t => global::Android.Util.Log.Warn("MvxActivity", view.ViewModelType.Name + ".Initialize failed: " + t.Exception),
                TaskContinuationOptions.OnlyOnFaulted);
            view.ViewModel = viewModel;
        }
    }
}

namespace MvvmCross.Forms.Platforms.Android.Views
{
    /// <summary>The activity that shows the Forms application.</summary>
    public class MvxFormsAppCompatActivity : FormsAppCompatActivity, IMvxEventSourceActivity, IMvxAndroidView
    {
        public event EventHandler<MvxValueEventArgs<Bundle>> CreateWillBeCalled;
        public event EventHandler<MvxValueEventArgs<Bundle>> CreateCalled;
        public event EventHandler<MvxValueEventArgs<Intent>> NewIntentCalled;
        public event EventHandler StartCalled;
        public event EventHandler RestartCalled;
        public event EventHandler ResumeCalled;
        public event EventHandler PauseCalled;
        public event EventHandler StopCalled;
        public event EventHandler DestroyCalled;

        public object DataContext { get; set; }

        public IMvxViewModel ViewModel
        {
            get => DataContext as IMvxViewModel;
            set
            {
                DataContext = value;
                OnViewModelSet();
            }
        }

        public virtual Type ViewModelType => null;

        /// <summary>The Forms application that the setup made.</summary>
        public Xamarin.Forms.Application FormsApplication => Mvx.IoCProvider.Resolve<IMvxFormsViewPresenter>().FormsApplication;

        protected virtual void OnViewModelSet()
        {
        }

        protected override void OnCreate(Bundle bundle)
        {
            MvxAndroidSetupSingleton.EnsureSingletonAvailable(ApplicationContext).EnsureInitialized();
            CreateWillBeCalled?.Invoke(this, new MvxValueEventArgs<Bundle>(bundle));
            base.OnCreate(bundle);
            CreateCalled?.Invoke(this, new MvxValueEventArgs<Bundle>(bundle));
            ViewModel?.ViewCreated();
            RunAppStart(bundle);
        }

        /// <summary>
        /// Forms is initialised for this activity, the app start runs once per process (its first
        /// navigation puts the first page in place), then the Forms application is loaded. A start
        /// whose navigation does not finish at once goes on on the main loop.
        /// </summary>
        protected virtual void RunAppStart(Bundle bundle)
        {
            InitializeForms(bundle);
            if (MvxAndroidSetupSingleton.TryStartApp())
            {
                var start = Mvx.IoCProvider.Resolve<IMvxAppStart>().StartAsync(GetAppStartHint(bundle));
                if (start.IsCompleted)
                    start.GetAwaiter().GetResult();
                else
                    start.ContinueWith(t => global::Android.Util.Log.Warn("MvxFormsAppCompatActivity", "The app start failed: " + t.Exception),
                        TaskContinuationOptions.OnlyOnFaulted);
            }
            InitializeApplication();
        }

        protected virtual object GetAppStartHint(object hint) => null;

        protected virtual void InitializeForms(Bundle bundle)
        {
            if (!Xamarin.Forms.Forms.IsInitialized)
                Xamarin.Forms.Forms.Init(this, bundle);
            if (Xamarin.Forms.Application.Current != FormsApplication)
                Xamarin.Forms.Application.Current = FormsApplication;
        }

        protected virtual void InitializeApplication()
        {
            LoadApplication(FormsApplication);
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            NewIntentCalled?.Invoke(this, new MvxValueEventArgs<Intent>(intent));
        }

        protected override void OnStart()
        {
            base.OnStart();
            StartCalled?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnRestart()
        {
            base.OnRestart();
            RestartCalled?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnResume()
        {
            base.OnResume();
            ResumeCalled?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnPause()
        {
            PauseCalled?.Invoke(this, EventArgs.Empty);
            base.OnPause();
        }

        protected override void OnStop()
        {
            StopCalled?.Invoke(this, EventArgs.Empty);
            base.OnStop();
        }

        protected override void OnDestroy()
        {
            DestroyCalled?.Invoke(this, EventArgs.Empty);
            base.OnDestroy();
        }
    }

    public class MvxFormsAppCompatActivity<TViewModel> : MvxFormsAppCompatActivity where TViewModel : class, IMvxViewModel
    {
        public new TViewModel ViewModel
        {
            get => (TViewModel)base.ViewModel;
            set => base.ViewModel = value;
        }

        public override Type ViewModelType => typeof(TViewModel);
    }

    /// <summary>
    /// The launcher activity: it runs the setup when created (MvxAndroidSetupSingleton), and once
    /// it is resumed and the setup has run, RunAppStartAsync starts the app.
    /// </summary>
    public abstract class MvxFormsSplashScreenActivity : Activity, IMvxSetupMonitor
    {
        private Bundle _bundle;
        private bool _isResumed;

        protected MvxFormsSplashScreenActivity()
        {
            RegisterSetup();
        }

        protected virtual void RegisterSetup()
        {
        }

        protected override void OnCreate(Bundle bundle)
        {
            _bundle = bundle;
            MvxAndroidSetupSingleton.EnsureSingletonAvailable(ApplicationContext).InitializeAndMonitor(this);
            base.OnCreate(bundle);
        }

        protected override void OnResume()
        {
            base.OnResume();
            _isResumed = true;
            MvxAndroidSetupSingleton.EnsureSingletonAvailable(ApplicationContext).InitializeAndMonitor(this);
        }

        protected override void OnPause()
        {
            _isResumed = false;
            base.OnPause();
        }

        public virtual Task InitializationComplete()
        {
            if (!_isResumed)
                return Task.CompletedTask;
            return RunAppStartAsync(_bundle);
        }

        /// <summary>By default the app start runs here (once per process); an app may start its Forms activity instead.</summary>
        protected virtual async Task RunAppStartAsync(Bundle bundle)
        {
            if (MvxAndroidSetupSingleton.TryStartApp())
                await Mvx.IoCProvider.Resolve<IMvxAppStart>().StartAsync();
            else
                Finish();
        }
    }

    public abstract class MvxFormsSplashScreenActivity<TMvxAndroidSetup, TApplication, TFormsApplication> : MvxFormsSplashScreenActivity
        where TMvxAndroidSetup : Core.MvxFormsAndroidSetup<TApplication, TFormsApplication>, new()
        where TApplication : class, IMvxApplication, new()
        where TFormsApplication : Xamarin.Forms.Application, new()
    {
        protected override void RegisterSetup()
        {
            MvxAndroidSetupSingleton.RegisterSetupType<TMvxAndroidSetup>();
        }
    }
}
