using System;
using System.IO;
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

        private static string Frames(string name) =>
            Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "Ralvolix.Core.Tests", "Frames", name);

        [Fact]
        public async Task ATestRunFromTheDashboardGivesAKeptAndUploadedResult()
        {
            Phone.CameraFolder(Frames("faint-t-line"));
            _fixture.Navigate(n => n.Navigate<Ralvolix.Core.ViewModels.Tabbed.TabbedRootViewModel>());
            await _fixture.Shown<HomePage>();
            Assert.True(Phone.WaitFor("This is the local stand-in portal."), Phone.Screen());
            Assert.True(Phone.Tap("This is the local stand-in portal."), Phone.Screen());

            await _fixture.Shown<InstructionPage>();
            Console.WriteLine(Phone.Screen());
            Assert.True(Phone.Tap("Skip"), Phone.Screen());
            await _fixture.Shown<TimerPage>();
            Console.WriteLine(Phone.Screen());
            Assert.True(Phone.Tap("Skip timer"), Phone.Screen());
            Assert.True(Phone.WaitFor("Skip the timer?"), Phone.Screen());
            // The popup's own button, the last one of that name on screen.
            Assert.True(Phone.Tap(LastNumber("<Skip timer>")), Phone.Screen());

            // The camera films the faint line's frames; the reading gives the result's detail.
            await _fixture.Shown<ImageCapturePage>();
            Assert.True(Phone.WaitFor("Scan your test"), Phone.Screen());
            await _fixture.Shown<ResultDetailPage>(90);
            Assert.True(Phone.WaitFor("35 µg/g"), Phone.Screen());
            Assert.Contains("== Normal ==", Phone.Screen());
            Assert.Contains("Calprotectin batch, valid", Phone.Screen());

            int Kept()
            {
                lock (_fixture.Portal.State.Gate)
                    return _fixture.Portal.State.Data.Results.Count(r => (double?)r["value"] == 35.19);
            }
            var before = Kept();
            Assert.True(Phone.Tap("Back"), Phone.Screen());
            await _fixture.Shown<ResultRecordedPage>(30);
            await PhoneFixture.Until(() => Kept() > before, 20);
            Assert.Equal(before + 1, Kept());
        }

        private string LastNumber(string element)
        {
            var line = Phone.Screen().Split('\n').Last(l => l.Contains(element));
            return line.Substring(line.IndexOf('[') + 1, line.IndexOf(']') - line.IndexOf('[') - 1);
        }
    }
}
