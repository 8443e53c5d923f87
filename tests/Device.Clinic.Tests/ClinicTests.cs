using System;
using System.Linq;
using System.Threading.Tasks;
using Device.Pages.Tests;
using Ralvolix.UI.Pages;
using Xunit;

namespace Device.Clinic.Tests
{
    /// <summary>
    /// A clinic user's jobs: the PIN, set on first entry and asked for at each sign-in, and a test
    /// run for a patient, from the dashboard to the patient's results; and, signed in between as
    /// the patient bob, the policies accepted at first sign-in; and the app version checked at sign-in.
    /// </summary>
    [Collection("Clinic")]
    public class ClinicTests
    {
        private readonly ClinicFixture _fixture;

        public ClinicTests(ClinicFixture fixture)
        {
            _fixture = fixture;
        }

        private Phone Phone => _fixture.Phone;

        [Fact]
        public async Task ATestForTheChosenPatientAndTestTypeIsUploadedAndListedUnderThePatient()
        {
            Phone.CameraFolder(PhoneFixture.Frames("strong-t-line"));
            async Task ChooseBob()
            {
                await _fixture.Shown<PatientSelectionPage>();
                Assert.True(Phone.WaitFor("Bob Baker"), Phone.Screen());
                Assert.True(Phone.Tap("Bob Baker"), Phone.Screen());
                Assert.True(Phone.WaitFor("Is this the correct patient?"), Phone.Screen());
                Assert.True(Phone.Tap("Yes"), Phone.Screen());
            }
            Assert.True(Phone.Tap("This is the local stand-in portal."), Phone.Screen());
            // The search keeps the patients whose name, user name or number holds the text.
            await _fixture.Shown<PatientSelectionPage>();
            Assert.True(Phone.WaitFor("Alice Archer"), Phone.Screen());
            Assert.True(Phone.Type(_fixture.NumberOf("{"), "bak"), Phone.Screen());
            await PhoneFixture.Until(() => !Phone.Screen().Contains("Alice Archer"), 10);
            Assert.DoesNotContain("Alice Archer", Phone.Screen());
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

            int Kept() => _fixture.Kept(r => (int?)r["patient_id"] == 2 && (int?)r["user_id"] == 10);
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

        [Fact]
        public async Task APinIsSetOnFirstEntryAndAskedForAtTheNextSignIn()
        {
            var log = await PhoneFixture.Logged(async () =>
            {
                // Another clinic user signs in for the first time: a run of digits is too simple,
                // and the confirmation must repeat the PIN.
                _fixture.SwitchTo("nurse", "nurse-pass-1");
                Assert.True(Phone.WaitFor("Create a PIN", 30), Phone.Screen());
                _fixture.EnterPin("123456");
                Assert.True(Phone.WaitFor("PIN too simple"), Phone.Screen());
                Assert.True(Phone.Tap("OK"), Phone.Screen());
                _fixture.EnterPin("258147");
                Assert.True(Phone.WaitFor("Confirm your PIN"), Phone.Screen());
                _fixture.EnterPin("258149");
                Assert.True(Phone.WaitFor("The PINs do not match."), Phone.Screen());
                _fixture.EnterPin("258147");
                await _fixture.Shown<HomePage>(30);

                // At the next sign-in the PIN is asked for, and a wrong one is refused.
                _fixture.SwitchTo("nurse", "nurse-pass-1");
                Assert.True(Phone.WaitFor("Enter your PIN", 30), Phone.Screen());
                _fixture.EnterPin("147258");
                Assert.True(Phone.WaitFor("Incorrect PIN."), Phone.Screen());
                _fixture.EnterPin("258147");
                await _fixture.Shown<HomePage>(30);
            });
            // Each key press is felt, and so are the refusals and the accepted PIN.
            Assert.Contains("D/Haptics: ContextClick", log);
            Assert.Contains("D/Haptics: Reject", log);
            Assert.Contains("D/Haptics: Confirm", log);

            _fixture.SwitchTo("clinic", "clinic-pass-1");
            await _fixture.EnterTheClinicPin();
        }

        [Fact]
        public async Task APatientAcceptsThePoliciesAtFirstSignInAndReadsThemFromSupport()
        {
            bool Accepted()
            {
                lock (_fixture.Portal.State.Gate)
                    return _fixture.Portal.State.User(2).AppEulaStatus && _fixture.Portal.State.User(2).AppPrivacyStatus;
            }
            Assert.False(Accepted());
            _fixture.SwitchTo("bob", "bob-pass-12");
            await _fixture.Shown<EulaPage>(30);
            Assert.True(Phone.WaitFor("You may use this app to read your own tests."), Phone.Screen());
            Assert.True(Phone.Tap("Accept"), Phone.Screen());
            await _fixture.Shown<PrivacyPolicyPage>();
            Assert.True(Phone.WaitFor("Your results are kept by your clinic."), Phone.Screen());
            Assert.True(Phone.Tap("Accept"), Phone.Screen());
            await _fixture.Shown<HomePage>(30);
            Assert.True(Accepted());

            // Bob's clinic does not let its patients edit their details.
            Assert.True(Phone.Tap("Profile"), Phone.Screen());
            Assert.True(Phone.WaitFor("My profile"), Phone.Screen());
            Assert.True(Phone.Tap("My profile"), Phone.Screen());
            await _fixture.Shown<ProfileInformationPage>();
            Assert.True(Phone.WaitFor("bob@example.com"), Phone.Screen());
            Assert.DoesNotContain("<Edit>", Phone.Screen());
            Phone.Back();

            // From support the agreement is shown to be read, not accepted again.
            Assert.True(Phone.WaitFor("Help and support"), Phone.Screen());
            Assert.True(Phone.Tap("Help and support"), Phone.Screen());
            await _fixture.Shown<SupportPage>();
            Assert.True(Phone.WaitFor("Licence agreement"), Phone.Screen());
            Assert.True(Phone.Tap("Licence agreement"), Phone.Screen());
            await _fixture.Shown<EulaPage>();
            Assert.True(Phone.WaitFor("You may use this app to read your own tests."), Phone.Screen());
            Assert.DoesNotContain("<Accept>", Phone.Screen());

            Phone.Back();
            Phone.Back();
            _fixture.SwitchTo("clinic", "clinic-pass-1");
            await _fixture.EnterTheClinicPin();
        }

        [Fact]
        public async Task AnOlderVersionIsOfferedTheUpdateAndAnUnsupportedOneGoesNoFurtherThanIt()
        {
            try
            {
                // Older than the latest: the update is offered, and "Later" goes on to the PIN.
                Environment.SetEnvironmentVariable("ESSENTIALS_APP_VERSION", "0.9.5");
                _fixture.SwitchTo("clinic", "clinic-pass-1");
                Assert.True(Phone.WaitFor("Update available", 30), Phone.Screen());
                Assert.True(Phone.Tap("Later"), Phone.Screen());
                await _fixture.EnterTheClinicPin();

                // Below the minimum: the update opens the store's page and the app stops there.
                Environment.SetEnvironmentVariable("ESSENTIALS_APP_VERSION", "0.8.0");
                var log = await PhoneFixture.Logged(async () =>
                {
                    _fixture.SwitchTo("clinic", "clinic-pass-1");
                    Assert.True(Phone.WaitFor("Update required", 30), Phone.Screen());
                    Assert.True(Phone.Tap("Update"), Phone.Screen());
                    await Task.Delay(500);
                });
                Assert.Contains("Browser: would open https://portal.example/update/android", log);
                Assert.IsType<StartupPage>(Phone.CurrentPage);
            }
            finally
            {
                Environment.SetEnvironmentVariable("ESSENTIALS_APP_VERSION", null);
            }

            _fixture.Navigate(n => n.Navigate<Ralvolix.Core.ViewModels.Login.LoginViewModel>());
            Assert.True(Phone.WaitFor("Forgot password?"), Phone.Screen());
            _fixture.LogIn("clinic", "clinic-pass-1");
            await _fixture.EnterTheClinicPin();
        }
    }
}
