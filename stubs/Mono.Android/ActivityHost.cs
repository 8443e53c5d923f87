// Stand-in for Mono.Android (the Android host): the part of Android's activity manager that the
// host program (the Device) drives. It finds the launcher activity and the activity an intent is
// for, keeps the back stack, and calls each activity's lifecycle in Android's order.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.Content;
using Android.Content.PM;

namespace Android.App
{
    /// <summary>
    /// The host's hook for activities. Call it on the main loop: the thread whose
    /// SynchronizationContext runs the app's main-thread work (MainLoop, taken from the first
    /// Launch when not set). Activities that the app starts or finishes are handled on that loop
    /// once the caller returns, as on Android; without a loop they are handled at the end of the
    /// current lifecycle step.
    /// </summary>
    public static class ActivityHost
    {
        private static readonly object Gate = new object();
        private static readonly List<Activity> Stack = new List<Activity>();
        private static readonly Queue<Action> Pending = new Queue<Action>();
        private static SynchronizationContext _mainLoop;
        private static bool _busy;
        private static bool _inBackground;

        /// <summary>The main loop; set by the host, or taken from the caller of the first Launch.</summary>
        public static SynchronizationContext MainLoop
        {
            get => Volatile.Read(ref _mainLoop);
            set => Volatile.Write(ref _mainLoop, value);
        }

        /// <summary>The activities from the bottom of the back stack to its top.</summary>
        public static IReadOnlyList<Activity> Activities
        {
            get
            {
                lock (Gate)
                    return Stack.ToArray();
            }
        }

        /// <summary>The activity on top, or null when none is left (the app has closed).</summary>
        public static Activity Top
        {
            get
            {
                lock (Gate)
                    return Stack.Count == 0 ? null : Stack[Stack.Count - 1];
            }
        }

        /// <summary>Raised on the main loop after activities were started, finished or brought back.</summary>
        public static event EventHandler ActivitiesChanged;

        /// <summary>
        /// Raised on the main loop with an intent that no activity of the app takes: one for another
        /// app (a class name of another package, a web address to open). Without a handler the
        /// intent goes to the device log.
        /// </summary>
        public static event EventHandler<Intent> ExternalIntent;

        /// <summary>The activity of the assembly that is declared with MainLauncher = true.</summary>
        public static Type FindMainLauncher(Assembly assembly)
        {
            return assembly.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
                   ?? throw new InvalidOperationException("No activity of " + assembly.GetName().Name + " has MainLauncher = true");
        }

        /// <summary>Starts the app as the launcher does: the MainLauncher activity with a MAIN intent.</summary>
        public static Activity LaunchMainLauncher(Assembly appAssembly)
        {
            var intent = new Intent(Intent.ActionMain) { Component = FindMainLauncher(appAssembly) };
            intent.AddCategory(Intent.CategoryLauncher);
            return Launch(intent);
        }

        /// <summary>
        /// Delivers the intent now, on the calling thread: an explicit one to its activity class
        /// (one the app doesn't declare goes to the device log, unstarted) or to the activity
        /// declared with its class name, an implicit one (a deep link) to the activity whose intent
        /// filter takes it; one that none takes goes to ExternalIntent. Returns the activity on
        /// top afterwards, after the starts and finishes that this caused have run.
        /// </summary>
        public static Activity Launch(Intent intent)
        {
            if (MainLoop == null)
                MainLoop = SynchronizationContext.Current;
            Transition(() => Deliver(intent));
            return Top;
        }

        /// <summary>What Context.StartActivity does: the intent is delivered on the main loop later.</summary>
        public static void StartActivity(Intent intent)
        {
            Schedule(() => Deliver(intent));
        }

        /// <summary>The back key: the top activity's OnBackPressed.</summary>
        public static void PressBack()
        {
            Transition(() => Top?.OnBackPressed());
        }

        /// <summary>The home key: the top activity is paused and stopped.</summary>
        public static void MoveToBackground()
        {
            Transition(() =>
            {
                var top = Top;
                if (top == null || _inBackground)
                    return;
                _inBackground = true;
                if (top.State == ActivityState.Resumed)
                    top.PerformPause();
                top.PerformStop();
            });
        }

        /// <summary>Back from the home screen: the top activity restarts and resumes.</summary>
        public static void BringToForeground()
        {
            Transition(() =>
            {
                var top = Top;
                if (top == null || !_inBackground)
                    return;
                _inBackground = false;
                Show(top);
            });
        }

        /// <summary>The permission dialog's answer, given to the top activity.</summary>
        public static void DeliverPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            Transition(() => Top?.OnRequestPermissionsResult(requestCode, permissions, grantResults));
        }

        /// <summary>Runs the action at once on the main loop (or when there is none), else posts it there.</summary>
        public static void RunOnMainLoop(Action action)
        {
            var loop = MainLoop;
            if (loop == null || SynchronizationContext.Current == loop)
                action();
            else
                loop.Post(_ => action(), null);
        }

        internal static void RequestFinish(Activity activity)
        {
            Schedule(() => Destroy(activity));
        }

        private static void Schedule(Action step)
        {
            var loop = MainLoop;
            if (loop != null)
            {
                loop.Post(_ => Transition(step), null);
                return;
            }
            lock (Gate)
            {
                if (_busy)
                {
                    Pending.Enqueue(step);
                    return;
                }
            }
            Transition(step);
        }

        /// <summary>Runs one step, then whatever it scheduled while no loop was set, then tells the host.</summary>
        private static void Transition(Action step)
        {
            bool outer;
            lock (Gate)
            {
                outer = !_busy;
                _busy = true;
            }
            try
            {
                step();
                if (!outer)
                    return;
                while (true)
                {
                    Action next;
                    lock (Gate)
                    {
                        if (Pending.Count == 0)
                            break;
                        next = Pending.Dequeue();
                    }
                    next();
                }
            }
            finally
            {
                if (outer)
                {
                    lock (Gate)
                        _busy = false;
                }
            }
            ActivitiesChanged?.Invoke(null, EventArgs.Empty);
        }

        private static void Deliver(Intent intent)
        {
            var type = Resolve(intent);
            if (type == null && intent.Component != null)
            {
                // An explicit intent starts only an activity that the app declares.
                Android.Util.Log.Warn("ActivityManager", "Unable to find explicit activity class " + intent.Component.FullName);
                return;
            }
            if (type == null)
            {
                var external = ExternalIntent;
                if (external != null)
                    external(null, intent);
                else
                    Android.Util.Log.Warn("ActivityManager", "No activity found to handle " + intent);
                return;
            }
            // An app in the background is started by the app in front, into that app's task: a
            // single-top activity is made anew there, not handed the intent.
            var fromAnotherApp = _inBackground;
            _inBackground = false;
            var declared = type.GetCustomAttribute<ActivityAttribute>();
            var singleTop = !fromAnotherApp && (declared?.LaunchMode == LaunchMode.SingleTop || (intent.Flags & ActivityFlags.SingleTop) != 0);
            var top = Top;

            if ((intent.Flags & ActivityFlags.ClearTop) != 0)
            {
                var existing = Activities.LastOrDefault(a => a.GetType() == type && !a.IsFinishing);
                if (existing != null)
                {
                    foreach (var above in Activities.SkipWhile(a => a != existing).Skip(1).Reverse().ToArray())
                        Destroy(above);
                    if (singleTop)
                    {
                        NewIntent(existing, intent);
                        return;
                    }
                    Destroy(existing);
                    top = Top;
                }
            }

            if (singleTop && top != null && top.GetType() == type && !top.IsFinishing)
            {
                NewIntent(top, intent);
                return;
            }

            var activity = (Activity)Activator.CreateInstance(type);
            activity.Intent = intent;
            if (top != null && top.State == ActivityState.Resumed)
                top.PerformPause();
            lock (Gate)
                Stack.Add(activity);
            activity.PerformCreate(null);
            if (activity.IsFinishing)
            {
                Destroy(activity);
                return;
            }
            activity.PerformStart();
            activity.PerformResume();
            if (top != null && !top.IsDestroyed)
            {
                if (top.State != ActivityState.Stopped)
                    top.PerformStop();
                if (top.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true)
                {
                    top.IsFinishing = true;
                    Destroy(top);
                }
            }
        }

        private static void NewIntent(Activity activity, Intent intent)
        {
            if (activity.State == ActivityState.Resumed)
                activity.PerformPause();
            activity.PerformNewIntent(intent);
            Show(activity);
        }

        /// <summary>Brings a paused or stopped activity back to resumed.</summary>
        private static void Show(Activity activity)
        {
            if (activity.State == ActivityState.Stopped)
            {
                activity.PerformRestart();
                activity.PerformStart();
            }
            if (activity.State != ActivityState.Resumed)
                activity.PerformResume();
        }

        private static void Destroy(Activity activity)
        {
            if (activity.IsDestroyed)
                return;
            activity.IsFinishing = true;
            bool wasTop;
            lock (Gate)
                wasTop = Stack.Count > 0 && Stack[Stack.Count - 1] == activity;
            if (activity.State == ActivityState.Resumed)
                activity.PerformPause();
            lock (Gate)
                Stack.Remove(activity);
            var below = Top;
            if (wasTop && below != null && !_inBackground)
                Show(below);
            if (activity.State == ActivityState.Started || activity.State == ActivityState.Paused)
                activity.PerformStop();
            activity.PerformDestroy();
        }

        /// <summary>
        /// The activity class an intent is for: its component (a declared activity deriving from it
        /// when it is a base class), else the declared activity whose filter takes the action, the
        /// categories and the data's scheme and host.
        /// </summary>
        private static Type Resolve(Intent intent)
        {
            var declared = DeclaredActivities();
            if (intent.Component != null)
                return declared.Contains(intent.Component) ? intent.Component : null;
            if (intent.ClassName != null)
            {
                return declared.FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>().Name == intent.ClassName ||
                                                    t.FullName == intent.ClassName);
            }
            return declared.FirstOrDefault(t => t.GetCustomAttributes<IntentFilterAttribute>().Any(f => Matches(f, intent)));
        }

        private static bool Matches(IntentFilterAttribute filter, Intent intent)
        {
            if (intent.Action == null || filter.Actions == null || !filter.Actions.Contains(intent.Action))
                return false;
            var categories = filter.Categories ?? Array.Empty<string>();
            if (!categories.Contains(Intent.CategoryDefault) || intent.Categories.Any(c => !categories.Contains(c)))
                return false;
            if (filter.DataScheme == null && filter.DataHost == null)
                return intent.Data == null;
            if (intent.Data == null)
                return false;
            return (filter.DataScheme == null || string.Equals(filter.DataScheme, intent.Data.Scheme, StringComparison.OrdinalIgnoreCase)) &&
                   (filter.DataHost == null || string.Equals(filter.DataHost, intent.Data.Host, StringComparison.OrdinalIgnoreCase));
        }

        private static List<Type> DeclaredActivities()
        {
            var types = new List<Type>();
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.IsDynamic)
                    continue;
                Type[] all;
                try
                {
                    all = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    all = e.Types.Where(t => t != null).ToArray();
                }
                types.AddRange(all.Where(t => typeof(Activity).IsAssignableFrom(t) && !t.IsAbstract &&
                                              t.GetCustomAttribute<ActivityAttribute>() != null));
            }
            return types;
        }
    }
}
