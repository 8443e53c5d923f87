// Stand-in for Xamarin.Forms.Platform.Android (the Forms renderer host): Forms.Init. Off device it
// installs headless platform services: main-thread work goes to the host's main loop, timers and
// the animation ticker post to it, named font sizes are Android's, and the device is a phone of
// the display that Xamarin.Essentials reports. Renderers are registered from ExportRenderer.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        /// <summary>True once Init has installed the platform services.</summary>
        public static bool IsInitialized { get; private set; }

        /// <summary>The context given to the last Init (an activity, or the application context).</summary>
        public static Context Context { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            Init(activity, bundle, null);
        }

        /// <summary>
        /// The first call installs the platform services and registers the renderers of the loaded
        /// assemblies; each call after it registers those of assemblies loaded since.
        /// </summary>
        public static void Init(Context activity, Bundle bundle, Assembly resourceAssembly)
        {
            Context = activity;
            if (!IsInitialized)
            {
                Device.PlatformServices = new HeadlessPlatformServices(SynchronizationContext.Current);
                Device.Info = new HeadlessDeviceInfo();
                Device.SetIdiom(TargetIdiom.Phone);
                Device.SetFlowDirection(FlowDirection.LeftToRight);
                DependencyService.Register<ISystemResourcesProvider, HeadlessResourcesProvider>();
                Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
                IsInitialized = true;
            }
            RendererRegistry.ScanLoadedAssemblies();
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>The platform services of a phone without a screen: see Forms.Init.</summary>
    internal sealed class HeadlessPlatformServices : IPlatformServices
    {
        private static readonly HttpClient Http = new HttpClient();
        private readonly SynchronizationContext _initContext;

        public HeadlessPlatformServices(SynchronizationContext initContext)
        {
            _initContext = initContext;
        }

        /// <summary>
        /// The host's main loop: Xamarin.Essentials' MainThread.MainLoop, else the activity
        /// host's, else the context of the thread that called Forms.Init.
        /// </summary>
        internal SynchronizationContext MainLoop =>
            Xamarin.Essentials.MainThread.MainLoop ?? global::Android.App.ActivityHost.MainLoop ?? _initContext;

        public bool IsInvokeRequired
        {
            get
            {
                var loop = MainLoop;
                return loop != null && SynchronizationContext.Current != loop;
            }
        }

        public string RuntimePlatform => Device.Android;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        /// <summary>Posted to the main loop, as Android's handler posts it, even from the main thread.</summary>
        public void BeginInvokeOnMainThread(Action action)
        {
            var loop = MainLoop;
            if (loop == null)
                action();
            else
                loop.Post(_ => action(), null);
        }

        public Ticker CreateTicker() => new HeadlessTicker(this);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).ToArray();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            var hash = MD5.HashData(Encoding.UTF8.GetBytes(input));
            return Convert.ToHexString(hash).ToLowerInvariant();
        }

        /// <summary>Android's sizes in scaled pixels.</summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Default:
                    if (typeof(Entry).IsAssignableFrom(targetElementType) || typeof(Editor).IsAssignableFrom(targetElementType) ||
                        typeof(SearchBar).IsAssignableFrom(targetElementType) || typeof(Picker).IsAssignableFrom(targetElementType))
                        return 18;
                    return 14;
                case NamedSize.Micro:
                    return 10;
                case NamedSize.Small:
                    return 14;
                case NamedSize.Medium:
                    return 18;
                case NamedSize.Large:
                    return 22;
                case NamedSize.Body:
                    return 16;
                case NamedSize.Caption:
                    return 12;
                case NamedSize.Header:
                    return 96;
                case NamedSize.Subtitle:
                    return 16;
                case NamedSize.Title:
                    return 24;
                default:
                    throw new ArgumentOutOfRangeException(nameof(size));
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => Http.GetStreamAsync(uri, cancellationToken);

        public IIsolatedStorageFile GetUserStoreForApplication() =>
            new FolderStorage(Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "forms"));

        /// <summary>Nothing opens a browser here: the URI goes to the device log.</summary>
        public void OpenUriAction(Uri uri)
        {
            global::Android.Util.Log.Debug("Forms", "OpenUri " + uri);
        }

        /// <summary>The callback runs on the main loop after each interval while it returns true.</summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => BeginInvokeOnMainThread(() =>
            {
                if (callback())
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                else
                    timer.Dispose();
            }));
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }

        public void QuitApplication()
        {
            global::Android.Util.Log.Warn("Forms", "QuitApplication is not supported on Android");
        }

        /// <summary>
        /// No native view measures itself here: text is taken as half its font size wide per
        /// character and 1.2 font sizes high, other views as 40 by 40.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            string text = null;
            var fontSize = 14.0;
            switch (view)
            {
                case Label label:
                    text = label.Text;
                    fontSize = label.FontSize;
                    break;
                case Button button:
                    text = button.Text;
                    fontSize = button.FontSize;
                    break;
                case Entry entry:
                    text = string.IsNullOrEmpty(entry.Text) ? entry.Placeholder : entry.Text;
                    fontSize = entry.FontSize;
                    break;
            }
            if (text == null)
                return new SizeRequest(new Size(Math.Min(40, widthConstraint), Math.Min(40, heightConstraint)));
            var width = text.Length * fontSize * 0.5;
            var lines = double.IsInfinity(widthConstraint) || widthConstraint <= 0 ? 1 : Math.Max(1, Math.Ceiling(width / widthConstraint));
            return new SizeRequest(new Size(Math.Min(width, widthConstraint), lines * fontSize * 1.2));
        }

        /// <summary>Signals the animation manager every 16 ms on the main loop while it runs.</summary>
        private sealed class HeadlessTicker : Ticker
        {
            private readonly HeadlessPlatformServices _services;
            private Timer _timer;

            public HeadlessTicker(HeadlessPlatformServices services)
            {
                _services = services;
            }

            protected override void EnableTimer()
            {
                _timer ??= new Timer(_ => _services.BeginInvokeOnMainThread(() => SendSignals()), null, 16, 16);
            }

            protected override void DisableTimer()
            {
                _timer?.Dispose();
                _timer = null;
            }
        }

        /// <summary>The app's store for cached downloads: a folder.</summary>
        private sealed class FolderStorage : IIsolatedStorageFile
        {
            private readonly string _root;

            public FolderStorage(string root)
            {
                _root = root;
                Directory.CreateDirectory(root);
            }

            private string Full(string path) => Path.Combine(_root, path);

            public Task CreateDirectoryAsync(string path)
            {
                Directory.CreateDirectory(Full(path));
                return Task.CompletedTask;
            }

            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) =>
                Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) =>
                Task.FromResult<Stream>(new FileStream(Full(path), mode, access));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
                Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
        }
    }

    /// <summary>The screen of the display that Xamarin.Essentials reports, in portrait.</summary>
    internal sealed class HeadlessDeviceInfo : DeviceInfo
    {
        private static Xamarin.Essentials.DisplayInfo Display => Xamarin.Essentials.DeviceDisplay.MainDisplayInfo;

        public override Size PixelScreenSize => new Size(Display.Width, Display.Height);

        public override Size ScaledScreenSize => new Size(Display.Width / Display.Density, Display.Height / Display.Density);

        public override double ScalingFactor => Display.Density;
    }

    /// <summary>The platform's styles behind Device.Styles (TitleStyle, BodyStyle, ...), in Android's sizes.</summary>
    internal sealed class HeadlessResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            return new ResourceDictionary
            {
                [Device.Styles.TitleStyleKey] = LabelStyle(24),
                [Device.Styles.SubtitleStyleKey] = LabelStyle(16),
                [Device.Styles.BodyStyleKey] = LabelStyle(14),
                [Device.Styles.CaptionStyleKey] = LabelStyle(12),
                [Device.Styles.ListItemTextStyleKey] = LabelStyle(16),
                [Device.Styles.ListItemDetailTextStyleKey] = LabelStyle(14)
            };
        }

        private static Style LabelStyle(double fontSize)
        {
            var style = new Style(typeof(Label));
            style.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = fontSize });
            return style;
        }
    }
}
