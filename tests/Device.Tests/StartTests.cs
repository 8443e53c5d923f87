using System;
using System.IO;
using Ralvolix.Core.Tests;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Device.Tests
{
    /// <summary>
    /// The program as the Device starts it, with the Portal running: a new user's first launch.
    /// </summary>
    [Collection("Portal")]
    public class StartTests
    {
        [Fact]
        public void ANewUserGoesThroughOnboardingToLoginAndSignsIn()
        {
            Environment.SetEnvironmentVariable("ESSENTIALS_APPDATA", Path.Combine(Path.GetTempPath(), "ralvolix-device-tests-" + Guid.NewGuid()));
            var phone = new Phone();
            phone.Start(typeof(Ralvolix.Droid.Setup).Assembly);

            Assert.True(phone.WaitFor("Loading"), phone.Screen());
            Assert.IsType<Ralvolix.UI.Pages.StartupPage>(phone.CurrentPage);
            Assert.True(phone.WaitFor("Welcome to Ralvolix"), phone.Screen());
            // The phone's model is on the Portal's supported list.
            Assert.Contains("Your phone is supported: Google Pixel 6", phone.Screen());
            for (var i = 0; i < 3; i++)
                Assert.True(phone.Pick("1", "left"));
            Assert.True(phone.Tap("Continue"), phone.Screen());
            Assert.True(phone.WaitFor("Forgot password?"), phone.Screen());
            Assert.IsType<Ralvolix.UI.Pages.LoginPage>(phone.CurrentPage);

            // A try with the username empty marks it invalid, and Log in no longer responds.
            Assert.True(phone.Tap("Log in"), phone.Screen());
            Assert.True(phone.WaitFor("<Log in> (disabled)"), phone.Screen());
            Assert.False(phone.Tap("Log in"), phone.Screen());

            // The password's Done key logs in.
            Assert.True(phone.Type("1", "alice"), phone.Screen());
            Assert.True(phone.Type("3", "not-her-password"), phone.Screen());
            Assert.True(phone.WaitFor("The username or password is incorrect."), phone.Screen());

            Assert.True(phone.Type("3", "alice-pass-1"), phone.Screen());
            // Past the start-up screen's work the patient goes on to the dashboard.
            var deadline = DateTime.UtcNow.AddSeconds(30);
            while (!(phone.CurrentPage is Ralvolix.UI.Pages.HomePage) && DateTime.UtcNow < deadline)
                System.Threading.Thread.Sleep(100);
            Assert.IsType<Ralvolix.UI.Pages.HomePage>(phone.CurrentPage);
        }
    }
}
