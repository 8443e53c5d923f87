using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Ralvolix.Core.Tests;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Device.Pages.Tests
{
    /// <summary>
    /// The Portal and the app on the Device, signed in through the login page (as the patient alice).
    /// </summary>
    public class PhoneFixture : IAsyncLifetime
    {
        private readonly PortalFixture _portal = new PortalFixture();

        public Phone Phone { get; } = new Phone();

        public async Task InitializeAsync()
        {
            await _portal.InitializeAsync();
            Environment.SetEnvironmentVariable("ESSENTIALS_APPDATA", Path.Combine(Path.GetTempPath(), "ralvolix-pages-tests-" + Guid.NewGuid()));
            Phone.Start(typeof(Ralvolix.Droid.Setup).Assembly);
            Phone.WaitFor("Welcome to Ralvolix");
            for (var i = 0; i < 3; i++)
                Phone.Pick("1", "left");
            Phone.Tap("Continue");
            Phone.WaitFor("Forgot password?");
            await SignIn();
        }

        /// <summary>Signs in on the login page as alice and waits for the dashboard.</summary>
        protected virtual async Task SignIn()
        {
            LogIn("alice", "alice-pass-1");
            await Until(() => Phone.CurrentPage is Ralvolix.UI.Pages.HomePage, 30);
        }

        /// <summary>Types the user's name and password on the login page, whose Done key logs in.</summary>
        public void LogIn(string username, string password)
        {
            Phone.Type(NumberOf("{"), username);
            Phone.Type(NumberOf("{", last: true), password);
        }

        public Task DisposeAsync() => _portal.DisposeAsync();

        public PortalFixture Portal => _portal;

        /// <summary>The folder of the sample camera frames of that name.</summary>
        public static string Frames(string name) =>
            Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "Ralvolix.Core.Tests", "Frames", name);

        /// <summary>How many of the results the Portal keeps are the ones asked for.</summary>
        public int Kept(Func<System.Text.Json.Nodes.JsonObject, bool> which)
        {
            lock (Portal.State.Gate)
                return Portal.State.Data.Results.Count(which);
        }

        /// <summary>Navigates to the view model as the app does, on the main thread.</summary>
        public void Navigate(Func<IMvxNavigationService, Task> navigation)
        {
            Phone.Run(() => { navigation(Mvx.IoCProvider.Resolve<IMvxNavigationService>()); });
        }

        /// <summary>Waits until the page of the given type is on screen and returns it.</summary>
        public async Task<TPage> Shown<TPage>(int seconds = 20) where TPage : Page
        {
            await Until(() => Phone.CurrentPage is TPage, seconds);
            return (TPage)Phone.CurrentPage;
        }

        /// <summary>From the instructions (skipped) through the timer (skipped) to the camera screen.</summary>
        public async Task SkipToCamera()
        {
            await Shown<Ralvolix.UI.Pages.InstructionPage>();
            Assert.True(Phone.Tap("Skip"), Phone.Screen());
            await Shown<Ralvolix.UI.Pages.TimerPage>();
            Assert.True(Phone.Tap("Skip timer"), Phone.Screen());
            Assert.True(Phone.WaitFor("Skip the timer?"), Phone.Screen());
            // The popup's own button, the last one of that name on screen.
            Assert.True(Phone.Tap(NumberOf("<Skip timer>", last: true)), Phone.Screen());
            await Shown<Ralvolix.UI.Pages.ImageCapturePage>();
            Assert.True(Phone.WaitFor("Scan your test"), Phone.Screen());
        }

        /// <summary>The number of the first (or the last) numbered element on screen that shows the text.</summary>
        public string NumberOf(string text, bool last = false)
        {
            var screen = Phone.Screen();
            var lines = screen.Split('\n').Where(l => l.Contains(text) && Regex.IsMatch(l, @"\[\d+\]"));
            var line = last ? lines.LastOrDefault() : lines.FirstOrDefault();
            Assert.True(line != null, "no numbered \"" + text + "\" on:\n" + screen);
            return Regex.Matches(line, @"\[(\d+)\]").Cast<Match>().Last().Groups[1].Value;
        }

        /// <summary>What the device logs while the action runs.</summary>
        public static async Task<string> Logged(Func<Task> action)
        {
            var log = new StringWriter();
            var error = Console.Error;
            Console.SetError(TextWriter.Synchronized(log));
            try
            {
                await action();
            }
            finally
            {
                Console.SetError(error);
            }
            return log.ToString();
        }

        public static async Task Until(Func<bool> condition, int seconds)
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition() && DateTime.UtcNow < until)
                await Task.Delay(100);
        }
    }

    [CollectionDefinition("Phone")]
    public class PhoneCollection : ICollectionFixture<PhoneFixture>
    {
    }
}
