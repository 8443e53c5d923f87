// Stand-in for Mono.Android (the Android host): activities, the attributes that declare them in
// the manifest, and their window. The lifecycle is driven by ActivityHost, as Android's activity
// manager would drive it.
using System;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;

namespace Android.App
{
    /// <summary>An activity's entry in the manifest.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public string Icon { get; set; }
        public string Name { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public bool Exported { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public LaunchMode LaunchMode { get; set; }
    }

    /// <summary>An intent filter of an activity or a service: the actions, categories and data it takes.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataScheme { get; set; }
        public string DataHost { get; set; }
    }

    public class Activity : Context
    {
        private Android.Views.Window _window;

        /// <summary>The intent that started the activity.</summary>
        public virtual Intent Intent { get; set; }

        public virtual Android.Views.Window Window => _window ??= new Android.Views.Window(this);

        public bool IsFinishing { get; internal set; }

        public bool IsDestroyed { get; internal set; }

        /// <summary>Where the activity is in its lifecycle; the host reads it.</summary>
        public ActivityState State { get; internal set; }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnRestart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void OnNewIntent(Intent intent)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
        }

        /// <summary>By default back leaves the activity.</summary>
        public virtual void OnBackPressed()
        {
            Finish();
        }

        /// <summary>Ends the activity; it is destroyed once the caller returns.</summary>
        public virtual void Finish()
        {
            if (IsFinishing)
                return;
            IsFinishing = true;
            ActivityHost.RequestFinish(this);
        }

        /// <summary>Runs the action at once on the main loop, else posts it there.</summary>
        public void RunOnUiThread(Action action)
        {
            ActivityHost.RunOnMainLoop(action);
        }

        internal void PerformCreate(Bundle savedInstanceState)
        {
            OnCreate(savedInstanceState);
            State = ActivityState.Created;
        }

        internal void PerformStart()
        {
            OnStart();
            State = ActivityState.Started;
        }

        internal void PerformRestart()
        {
            OnRestart();
        }

        internal void PerformResume()
        {
            OnResume();
            State = ActivityState.Resumed;
        }

        internal void PerformPause()
        {
            OnPause();
            State = ActivityState.Paused;
        }

        internal void PerformStop()
        {
            OnStop();
            State = ActivityState.Stopped;
        }

        internal void PerformDestroy()
        {
            OnDestroy();
            IsDestroyed = true;
            State = ActivityState.Destroyed;
        }

        internal void PerformNewIntent(Intent intent)
        {
            OnNewIntent(intent);
        }
    }

    public enum ActivityState
    {
        Initialized,
        Created,
        Started,
        Resumed,
        Paused,
        Stopped,
        Destroyed
    }
}

namespace Android.Views
{
    /// <summary>An activity's window; its decor view is the root of what the activity shows.</summary>
    public class Window : Java.Lang.Object
    {
        private View _decorView;

        public Window(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public View DecorView => _decorView ??= new Android.Widget.FrameLayout(Context);
    }
}
