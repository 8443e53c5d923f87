// Stand-in for the phone (Device): starts the app's launcher activity on a main loop of its own,
// shows the page on screen as text and carries out what the user does.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Device
{
    public class Phone
    {
        /// <summary>The phone's main thread: runs what is posted to it, one at a time.</summary>
        private sealed class MainLoop : SynchronizationContext
        {
            private readonly BlockingCollection<(SendOrPostCallback Callback, object State)> _queue = new BlockingCollection<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback d, object state) => _queue.Add((d, state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (Current == this)
                {
                    d(state);
                    return;
                }
                var done = new ManualResetEventSlim();
                Exception error = null;
                Post(_ =>
                {
                    try
                    {
                        d(state);
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                    finally
                    {
                        done.Set();
                    }
                }, null);
                done.Wait();
                if (error != null)
                    throw error;
            }

            public void Run()
            {
                SetSynchronizationContext(this);
                foreach (var (callback, state) in _queue.GetConsumingEnumerable())
                {
                    try
                    {
                        callback(state);
                    }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine("E/AndroidRuntime: " + e);
                    }
                }
            }
        }

        private readonly MainLoop _loop = new MainLoop();
        private readonly Screen _screen = new Screen();
        private Page _shown;

        /// <summary>The phone's screen size in pixels.</summary>
        public int WidthPixels { get; set; } = 1080;
        public int HeightPixels { get; set; } = 2400;

        /// <summary>
        /// Turns the phone on and opens the app: the language is the phone's (DEVICE_LANGUAGE,
        /// default en-GB), then the launcher activity of the app starts on the main loop.
        /// </summary>
        public void Start(System.Reflection.Assembly app) => Start(() => ActivityHost.LaunchMainLauncher(app));

        /// <summary>Turns the phone on and another app opens this one with the intent (see LinkIntent, ExtrasIntent).</summary>
        public void Start(Intent intent) => Start(() => ActivityHost.Launch(intent));

        private void Start(Action launch)
        {
            var culture = new CultureInfo(Environment.GetEnvironmentVariable("DEVICE_LANGUAGE") ?? "en-GB");
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = culture;
            new Thread(_loop.Run) { IsBackground = true, Name = "main", CurrentCulture = culture, CurrentUICulture = culture }.Start();
            Run(() =>
            {
                Xamarin.Essentials.MainThread.MainLoop = _loop;
                ActivityHost.MainLoop = _loop;
                FormsHost.CurrentPageChanged += (_, _) => ShowRenderers();
                launch();
            });
        }

        /// <summary>Runs the action on the main thread and waits for it.</summary>
        public void Run(Action action) => _loop.Send(_ => action(), null);

        public T Run<T>(Func<T> function)
        {
            T result = default;
            _loop.Send(_ => result = function(), null);
            return result;
        }

        /// <summary>The page on screen as text, each element that can be used numbered.</summary>
        public string Screen() => Run(() => _screen.Render(FormsHost.MainPage));

        public Page CurrentPage => Run(() => FormsHost.CurrentPage);

        /// <summary>Waits until the screen shows the text; false when it does not in time.</summary>
        public bool WaitFor(string text, int seconds = 20)
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            while (DateTime.UtcNow < until)
            {
                if (Screen().IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)
                    return true;
                Thread.Sleep(100);
            }
            return false;
        }

        public bool Tap(string which) => Act(which, target => Device.Screen.Tap(target));

        public bool Type(string which, string text) => Act(which, target => Device.Screen.Type(target.Element, text));

        public bool Pick(string which, string value) => Act(which, target => Device.Screen.Pick(target.Element, value));

        public void Back() => Run(ActivityHost.PressBack);

        /// <summary>Opens a link, as another app or the browser in front would, e.g. wrapper://login?....</summary>
        public void OpenLink(string uri) => FromAnotherApp(LinkIntent(uri));

        /// <summary>Another app in front starts this one with an intent carrying the given string extras.</summary>
        public void SendIntent(string action, params (string Key, string Value)[] extras) => FromAnotherApp(ExtrasIntent(action, extras));

        private void FromAnotherApp(Intent intent)
        {
            Run(() =>
            {
                ActivityHost.MoveToBackground();
                ActivityHost.Launch(intent);
            });
        }

        /// <summary>A link opened from the browser, which names itself in the intent's extras as browsers do.</summary>
        public static Intent LinkIntent(string uri) => new Intent(Intent.ActionView, Android.Net.Uri.Parse(uri)).AddCategory(Intent.CategoryBrowsable)
            .PutExtra("com.android.browser.application_id", "com.android.browser");

        public static Intent ExtrasIntent(string action, params (string Key, string Value)[] extras)
        {
            var intent = new Intent(action);
            foreach (var (key, value) in extras)
                intent.PutExtra(key, value);
            return intent;
        }

        /// <summary>
        /// Delivers a push message as the messaging service does: to the app's service that
        /// listens for messaging events, as an intent with the message's fields as extras.
        /// </summary>
        public bool Push(string title, string body)
        {
            return Run(() =>
            {
                var service = FormsHost.Activity?.GetType().Assembly.GetTypes().FirstOrDefault(t =>
                    typeof(Firebase.Messaging.FirebaseMessagingService).IsAssignableFrom(t) && t.GetCustomAttributes(typeof(IntentFilterAttribute), false)
                        .Cast<IntentFilterAttribute>().Any(f => f.Actions.Contains("com.google.firebase.MESSAGING_EVENT")));
                if (service == null)
                    return false;
                var intent = new Intent(Firebase.Messaging.FirebaseMessagingService.ActionReceive);
                intent.PutExtra("gcm.notification.title", title);
                intent.PutExtra("gcm.notification.body", body);
                ((Firebase.Messaging.FirebaseMessagingService)Activator.CreateInstance(service)).HandleIntent(intent);
                return true;
            });
        }

        /// <summary>The folder whose images the camera films from now on.</summary>
        public void CameraFolder(string folder) => Environment.SetEnvironmentVariable("DEVICE_CAMERA_FOLDER", folder);

        private bool Act(string which, Action<(string Kind, Element Element, object Item)> action)
        {
            return Run(() =>
            {
                _screen.Render(FormsHost.MainPage);
                var target = _screen.Find(which);
                if (target == null)
                    return false;
                if (Device.Screen.IsDisabled(target.Value.Element))
                {
                    Console.WriteLine("? " + which + " is disabled: it does not respond");
                    return false;
                }
                action(target.Value);
                return true;
            });
        }

        /// <summary>Native views of the page on screen (the camera preview) get their window.</summary>
        private void ShowRenderers()
        {
            var page = FormsHost.CurrentPage;
            if (_shown == page)
                return;
            if (_shown != null)
                FormsHost.DetachRenderers(_shown);
            _shown = page;
            if (page != null && ActivityHost.Top != null)
                FormsHost.AttachRenderers(page, ActivityHost.Top, WidthPixels, HeightPixels);
        }
    }
}
