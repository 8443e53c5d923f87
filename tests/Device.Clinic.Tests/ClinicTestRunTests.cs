using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Device.Pages.Tests;
using Ralvolix.UI.Pages;
using Xunit;

namespace Device.Clinic.Tests
{
    /// <summary>A clinic user's test run for a patient, from the dashboard to the patient's results.</summary>
    [Collection("Clinic")]
    public class ClinicTestRunTests
    {
        private readonly ClinicFixture _fixture;

        public ClinicTestRunTests(ClinicFixture fixture)
        {
            _fixture = fixture;
        }

        private Phone Phone => _fixture.Phone;

        [Fact]
        public async Task ATestForTheChosenPatientAndTestTypeIsUploadedAndListedUnderThePatient()
        {
            Phone.CameraFolder(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "Ralvolix.Core.Tests", "Frames", "strong-t-line"));
            async Task ChooseBob()
            {
                await _fixture.Shown<PatientSelectionPage>();
                Assert.True(Phone.WaitFor("Bob Baker"), Phone.Screen());
                Assert.True(Phone.Tap("Bob Baker"), Phone.Screen());
                Assert.True(Phone.WaitFor("Is this the correct patient?"), Phone.Screen());
                Assert.True(Phone.Tap("Yes"), Phone.Screen());
            }
            Assert.True(Phone.Tap("This is the local stand-in portal."), Phone.Screen());
            await ChooseBob();

            // Bob has two test types, so the test type is chosen.
            await _fixture.Shown<TestSelectionPage>();
            Assert.True(Phone.Pick(_fixture.NumberOf("(pick:"), "Calprotectin"), Phone.Screen());
            Assert.True(Phone.Tap("Continue"), Phone.Screen());
            await _fixture.SkipToCamera();

            // The strong line reads within Bob's own normal range (below 100 µg/g).
            await _fixture.Shown<ResultDetailPage>(90);
            Assert.True(Phone.WaitFor("98 µg/g"), Phone.Screen());
            Assert.Contains("== Normal ==", Phone.Screen());
            Assert.Contains("30-100 µg/g", Phone.Screen());

            int Kept()
            {
                lock (_fixture.Portal.State.Gate)
                    return _fixture.Portal.State.Data.Results.Count(r => (int?)r["patient_id"] == 2 && (int?)r["user_id"] == 10);
            }
            Assert.True(Phone.Tap("Back"), Phone.Screen());
            await _fixture.Shown<ResultRecordedPage>(30);
            await PhoneFixture.Until(() => Kept() == 1, 20);
            Assert.Equal(1, Kept());

            // The results tab lists the patients; Bob's results show the new one first.
            Assert.True(Phone.Tap("View results"), Phone.Screen());
            await ChooseBob();
            await _fixture.Shown<ResultHistoryPage>();
            Assert.True(Phone.WaitFor("98 µg/g"), Phone.Screen());
            Assert.Contains("Normal · Calprotectin batch, valid · 98 µg/g", Phone.Screen().Split('\n').First(l => l.Contains("µg/g")));
        }
    }
}
