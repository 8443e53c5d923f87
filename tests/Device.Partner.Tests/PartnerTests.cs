using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Device.Pages.Tests;
using Ralvolix.UI.Pages;
using Xunit;

namespace Device.Partner.Tests
{
    /// <summary>
    /// The Portal and the app on the Device, not signed in; a partner app, in front, starts it
    /// and is handed back what came of it.
    /// </summary>
    public class PartnerFixture : PhoneFixture
    {
        /// <summary>
        /// Filled from the ExternalIntent handler. Every reader and writer locks the list itself.
        /// </summary>
        public List<Intent> Returned { get; } = new List<Intent>();

        /// <summary>
        /// The base sign-in is not called, so the app stays signed out. The only work done here is
        /// attaching the collector of outgoing intents.
        /// </summary>
        protected override Task SignIn()
        {
            ActivityHost.ExternalIntent += (_, intent) =>
            {
                lock (Returned)
                    Returned.Add(intent);
            };
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// As an xUnit collection fixture, one PartnerFixture serves every test class in the "Partner"
    /// collection, so Returned keeps growing across tests.
    /// </summary>
    [CollectionDefinition("Partner")]
    public class PartnerCollection : ICollectionFixture<PartnerFixture>
    {
    }

    [Collection("Partner")]
    public class PartnerTests
    {
        /// <summary>
        /// Intent action that starts the app's login as a partner app does.
        /// </summary>
        private const string Launch = "ralvolix.CalApp.LoginActivity.action.LAUNCH";
        /// <summary>
        /// Fragment spliced into each json payload. It names the package and activity the answer is
        /// sent back to.
        /// </summary>
        private const string Callback = "\"WrapperCallbackPackage\":\"com.partner\";\"WrapperCallbackClass\":\"com.partner.ResultActivity\"";

        private readonly PartnerFixture _fixture;

        public PartnerTests(PartnerFixture fixture)
        {
            _fixture = fixture;
        }

        private Phone Phone => _fixture.Phone;

        /// <summary>
        /// Waits up to 30 for more than count intents, then returns the one at index count, which
        /// is the first sent after the launch. With 2 recorded before, it waits for a third and
        /// returns index 2. ElementAtOrDefault gives null on a timeout, which the callers' NotNull
        /// reports.
        /// </summary>
        private async Task<Intent> ReturnedAfter(int count)
        {
            await PhoneFixture.Until(() => { lock (_fixture.Returned) return _fixture.Returned.Count > count; }, 30);
            lock (_fixture.Returned)
                return _fixture.Returned.ElementAtOrDefault(count);
        }

        /// <summary>
        /// Runs once per launch form, each with the exact answer expected for it.
        /// </summary>
        [Theory]
        [InlineData("json", "{\"Uploaded\":\"true\",\"Error\":\"0\"}")]
        [InlineData("link", "https://partner.example/done?uploaded=true&error=0")]
        public async Task APartnerAppsLaunchSignsItsUserInRunsTheTestAndGetsTheOutcome(string launch, string outcome)
        {
            // The camera films the frames of the named set.
            Phone.CameraFolder(PhoneFixture.Frames("faint-t-line"));
            // Portal results for patient 1. The nullable cast counts a result without a patient_id
            // as no match instead of throwing.
            int Kept() => _fixture.Kept(r => (int?)r["patient_id"] == 1);
            var before = Kept();
            int returned;
            // The snapshot must come before the launch, or a fast answer would be counted as
            // earlier.
            lock (_fixture.Returned)
                returned = _fixture.Returned.Count;

            // Both forms carry the same server, test type, user and token: one in a json extra,
            // the other as query parameters.
            if (launch == "json")
                Phone.SendIntent(Launch, ("json", "{\"server\":\"http://127.0.0.1:5180\";\"testType\":\"CALE\";" + Callback + ";\"Username\":\"alice\";\"Token\":\"partner-token-alice\"}"));
            else
                Phone.OpenLink("wrapper://login?testType=CALE&server=http://127.0.0.1:5180&returnURL=https://partner.example/done&username=alice&token=partner-token-alice");
            await _fixture.SkipToCamera();
            // The limit of 90 covers the whole reading after the camera opens.
            await _fixture.Shown<ResultDetailPage>(90);
            Assert.True(Phone.WaitFor("35 µg/g"), Phone.Screen());
            // Back leaves the result before the returned intent is awaited.
            Assert.True(Phone.Tap("Back"), Phone.Screen());

            var intent = await ReturnedAfter(returned);
            Assert.NotNull(intent);
            // A json launch is answered in the json extra, and a link launch in the intent's data
            // as the return URL with its query.
            Assert.Equal(outcome, launch == "json" ? intent.Extras?.GetString("json") : intent.Data?.ToString());
            // Exactly one result was kept on the portal for this run.
            Assert.Equal(before + 1, Kept());
        }

        [Fact]
        public async Task ALaunchWithoutTheUsersTokenIsAnsweredWithError101()
        {
            int returned;
            lock (_fixture.Returned)
                returned = _fixture.Returned.Count;
            // Logging is captured for the whole body, including the long wait that follows.
            var log = await PhoneFixture.Logged(async () =>
            {
                Phone.SendIntent(Launch, ("json", "{\"server\":\"http://127.0.0.1:5180\";\"testType\":\"CALE\";" + Callback + ";\"Username\":\"alice\"}"));
                // It is answered once: no sign-in follows that would answer it again.
                await Task.Delay(25000);
            });

            var intent = await ReturnedAfter(returned);
            Assert.NotNull(intent);
            Assert.Equal("{\"Uploaded\":\"false\",\"Error\":\"101\"}", intent.Extras?.GetString("json"));
            // The log must show no error 2: a missing token is answered only with its own code.
            Assert.DoesNotContain("error=2", log);
        }

        [Fact]
        public async Task ALaunchWhoseServerIsNotOneOfTheUsersRegionsIsAnsweredWithError2()
        {
            int returned;
            lock (_fixture.Returned)
                returned = _fixture.Returned.Count;
            // The portal answers there too, but the global login lists it under another address.
            Phone.SendIntent(Launch, ("json", "{\"server\":\"http://localhost:5180\";\"testType\":\"CALE\";" + Callback + ";\"Username\":\"alice\";\"Token\":\"partner-token-alice\"}"));

            // The app must answer even though the server address was refused.
            var intent = await ReturnedAfter(returned);
            Assert.NotNull(intent);
            Assert.Equal("{\"Uploaded\":\"false\",\"Error\":\"2\"}", intent.Extras?.GetString("json"));
            // The app never turned to that server.
            Assert.NotEqual("http://localhost:5180", MvvmCross.Mvx.IoCProvider.Resolve<Ralvolix.Core.Interfaces.ISessionService>().Region?.APIHost);
        }
    }
}
