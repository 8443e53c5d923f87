/*
 * Drives whole test runs on the device through the shared "Phone" fixture, as the user would. Each
 * test points the phone's camera at a folder of frames and opens the dashboard. It taps the
 * dashboard item that starts a test, and the fixture's SkipToCamera skips the instructions and the
 * timer. What the reading gives is then checked on screen: the result detail, the error page, or
 * the time-out that returns to the timer. Where a result should reach the Portal, the tests count
 * the Portal's kept results before and after, since the fixture and its Portal are shared with the
 * collection's other tests.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Ralvolix.UI.Pages;
using Xunit;

namespace Device.Pages.Tests
{
    /// <summary>A test run from the dashboard to the result, as the user goes through it.</summary>
    [Collection("Phone")]
    public class TestRunTests
    {
        private readonly PhoneFixture _fixture;

        public TestRunTests(PhoneFixture fixture)
        {
            _fixture = fixture;
        }

        private Phone Phone => _fixture.Phone;

        /// <summary>
        /// From the dashboard through the instructions (skipped) and the timer (skipped) to the
        /// camera screen, with the camera filming the folder.
        /// </summary>
        private async Task StartTestFilming(string folder)
        {
            // Set before the dashboard opens, so these are the frames the camera screen films once
            // SkipToCamera reaches it.
            Phone.CameraFolder(folder);
            _fixture.Navigate(n => n.Navigate<Ralvolix.Core.ViewModels.Tabbed.TabbedRootViewModel>());
            await _fixture.Shown<HomePage>();
            // The dashboard item with this text is the one tapped to start a test, leading to the
            // instructions page that SkipToCamera waits for.
            Assert.True(Phone.WaitFor("This is the local stand-in portal."), Phone.Screen());
            Assert.True(Phone.Tap("This is the local stand-in portal."), Phone.Screen());
            await _fixture.SkipToCamera();
        }

        [Fact]
        public async Task ATestRunFromTheDashboardGivesAKeptAndUploadedResult()
        {
            // 90 seconds gives the camera screen time to film and read the frames before the
            // detail page must be showing.
            await StartTestFilming(PhoneFixture.Frames("faint-t-line"));

            // The camera films the faint line's frames; the reading gives the result's detail.
            await _fixture.Shown<ResultDetailPage>(90);
            Assert.True(Phone.WaitFor("35 µg/g"), Phone.Screen());
            Assert.Contains("== Normal ==", Phone.Screen());
            Assert.Contains("Calprotectin batch, valid", Phone.Screen());
            // The timer was skipped, so the test was not read late.
            Assert.DoesNotContain("after the timer ended", Phone.Screen());

            // The kept result is found by its stored value, 35.19, which the screen rounds to 35
            // µg/g. Counting before and after, and expecting exactly one more, shows that the Back
            // tap uploaded a single result whatever other tests left in the shared Portal.
            int Kept() => _fixture.Kept(r => (double?)r["value"] == 35.19);
            var before = Kept();
            Assert.True(Phone.Tap("Back"), Phone.Screen());
            await _fixture.Shown<ResultRecordedPage>(30);
            // Until only waits and never fails on time-out, so the Equal that follows is what
            // fails if nothing arrived.
            await PhoneFixture.Until(() => Kept() > before, 20);
            Assert.Equal(before + 1, Kept());

            // The result history lists it first, and it opens in its detail.
            _fixture.Navigate(n => n.Navigate<Ralvolix.Core.ViewModels.ResultHistory.ResultHistoryViewModel>());
            await _fixture.Shown<ResultHistoryPage>();
            Assert.True(Phone.WaitFor("35 µg/g"), Phone.Screen());
            // The first µg/g line is the list's top row, so this checks that the new result is
            // listed first with its status, batch and value.
            Assert.Contains("Normal · Calprotectin batch, valid · 35 µg/g", Phone.Screen().Split('\n').First(l => l.Contains("µg/g")));
            Assert.True(Phone.Tap("35 µg/g"), Phone.Screen());
            await _fixture.Shown<ResultDetailPage>();
            Assert.True(Phone.WaitFor("35 µg/g"), Phone.Screen());

            // Back returns to the list.
            Phone.Back();
            await _fixture.Shown<ResultHistoryPage>();
            Assert.True(Phone.WaitFor("35 µg/g"), Phone.Screen());
        }

        [Fact]
        public async Task AResultReadOfflineStaysPendingAndIsUploadedWhenThePortalIsBack()
        {
            await StartTestFilming(PhoneFixture.Frames("strong-t-line"));
            await _fixture.Shown<ResultDetailPage>(90);
            Assert.True(Phone.WaitFor("98 µg/g"), Phone.Screen());

            // This counts all of alice's results (patient 1) rather than one value, so any upload
            // during the offline part would show.
            int Kept() => _fixture.Kept(r => (int?)r["patient_id"] == 1);
            var before = Kept();
            // With this set to "1" the device acts as offline. The finally clears it even when an
            // assertion fails, so the shared app is online for later tests.
            Environment.SetEnvironmentVariable("ESSENTIALS_OFFLINE", "1");
            try
            {
                Assert.True(Phone.Tap("Back"), Phone.Screen());
                Assert.True(Phone.WaitFor("Your result has not been uploaded yet."), Phone.Screen());
                Assert.True(Phone.Tap("Continue"), Phone.Screen());
                await _fixture.Shown<ResultRecordedPage>();
                _fixture.Navigate(n => n.Navigate<Ralvolix.Core.ViewModels.ResultHistory.ResultHistoryViewModel>());
                await _fixture.Shown<ResultHistoryPage>();
                Assert.True(Phone.WaitFor("98 µg/g"), Phone.Screen());
                // Offline, the result is listed on the phone but the Portal has received nothing.
                Assert.Equal(before, Kept());
            }
            finally
            {
                Environment.SetEnvironmentVariable("ESSENTIALS_OFFLINE", null);
            }

            // Back online, pulling the history down sends the pending result.
            Assert.True(Phone.Pick(_fixture.NumberOf("98 µg/g"), "down"), Phone.Screen());
            // The pull-down on the result's row is what sends the pending result, once the
            // variable above is cleared.
            await PhoneFixture.Until(() => Kept() > before, 20);
            Assert.Equal(before + 1, Kept());
            Assert.True(Phone.WaitFor("98 µg/g"), Phone.Screen());
        }

        [Fact]
        public async Task WithoutACassetteTheScannerSearchesUntilTimeIsUpAndAbortReturnsToTheDashboard()
        {
            await StartTestFilming(PhoneFixture.Frames("no-cassette"));
            Assert.True(Phone.WaitFor("Line up the test with the guide on the screen"), Phone.Screen());

            // The scan is given 90 seconds, then the camera screen gives way to the timer.
            Assert.True(Phone.WaitFor("Time is up", 120), Phone.Screen());
            // The "Time is up" prompt shows over the camera page, which is still current; only its
            // OK moves on to the timer.
            Assert.IsType<ImageCapturePage>(Phone.CurrentPage);
            Assert.True(Phone.Tap("OK"), Phone.Screen());
            await _fixture.Shown<TimerPage>();

            // Closing the timer asks for confirmation first; Stop ends the test and goes back to
            // the dashboard.
            Assert.True(Phone.Tap("Close"), Phone.Screen());
            Assert.True(Phone.WaitFor("Stop the test?"), Phone.Screen());
            Assert.True(Phone.Tap("Stop"), Phone.Screen());
            await _fixture.Shown<HomePage>();
        }

        [Theory]
        [InlineData("CALE_B0901", "This test batch has expired.")]
        [InlineData("FOBT_F2001", "This test does not match the test type you selected.")]
        [InlineData("CALE_B9999", "This test batch was not recognised.")]
        public async Task ACassetteOfAnExpiredForeignOrUnknownBatchLeadsToTheErrorScreen(string barcode, string message)
        {
            // The frames are drawn from the barcode and written to a folder for the camera. Each
            // barcode is paired with the message its batch error shows.
            await StartTestFilming(Ralvolix.Core.Tests.CassetteFrames.Folder(Ralvolix.Core.Tests.CassetteFrames.Draw(100, 60, barcode)));

            await _fixture.Shown<ResultErrorPage>(90);
            Assert.True(Phone.WaitFor(message), Phone.Screen());
        }
    }
}
