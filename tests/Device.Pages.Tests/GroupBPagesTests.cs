using System;
using System.Linq;
using System.Threading.Tasks;
using Ralvolix.Core.Enums;
using Ralvolix.Core.Models;
using Ralvolix.Core.ViewModels.Healthcare;
using Ralvolix.Core.ViewModels.Notifications;
using Ralvolix.Core.ViewModels.PersonalNotes;
using Ralvolix.Core.ViewModels.Policy;
using Ralvolix.Core.ViewModels.Profile;
using Ralvolix.Core.ViewModels.ProfileInformation;
using Ralvolix.Core.ViewModels.RegulatoryInfo;
using Ralvolix.Core.ViewModels.ResultDetail;
using Ralvolix.Core.ViewModels.ResultError;
using Ralvolix.Core.ViewModels.ResultHistory;
using Ralvolix.Core.ViewModels.Support;
using Ralvolix.Core.ViewModels.Tutorial;
using Ralvolix.UI.Pages;
using Xamarin.Forms;
using Xunit;

namespace Device.Pages.Tests
{
    /// <summary>
    /// The result, history, profile, notes, notifications, support, tutorial, regulatory, policy
    /// and healthcare pages: each view model, navigated to as the app does with alice signed in,
    /// puts its page on screen with its bindings showing the view model's values.
    /// </summary>
    [Collection("Phone")]
    public class GroupBPagesTests
    {
        private readonly PhoneFixture _fixture;

        public GroupBPagesTests(PhoneFixture fixture)
        {
            _fixture = fixture;
        }

        private Phone Phone => _fixture.Phone;

        /// <summary>Waits for the page, then for the text on screen; fails with the screen.</summary>
        private async Task<TPage> ShowsText<TPage>(string text, int seconds = 20) where TPage : Page
        {
            var page = await _fixture.Shown<TPage>(seconds);
            Assert.True(page != null, "not on screen: " + typeof(TPage).Name + "\n" + Phone.Screen());
            Assert.True(Phone.WaitFor(text, seconds), "no \"" + text + "\" on " + typeof(TPage).Name + ":\n" + Phone.Screen());
            return page;
        }

        [Fact]
        public async Task ResultErrorShowsTheBatchError()
        {
            // ImageCaptureViewModel on an expired batch.
            _fixture.Navigate(n => n.Navigate<ResultErrorViewModel, BatchEnum>(BatchEnum.Expired));
            await ShowsText<ResultErrorPage>("This test batch has expired. Please use a new test kit.");
            Assert.Contains("<Back to dashboard>", Phone.Screen());
        }

        [Fact]
        public async Task AnUnfinishedResultIsDoneThroughItsBackItemAndTheResultIsRecorded()
        {
            // StartTestService with the reading of a test: the result, not yet finished.
            var result = new ApplicationResultModel
            {
                PatientId = 1,
                UserId = 1,
                TestName = "CALE",
                CalprotectinStatus = CalprotectinStatus.High,
                CalprotectinValue = 250,
                Batch = new Batch { Description = "Calprotectin batch, valid", LowerLimit = 30, UpperLimit = 1000, Unit = "µg/g" },
                PatientParameters = new PatientParameters { ModerateThreshold = 80, HighThreshold = 200 },
                IncubationTimerEndDateTime = DateTime.UtcNow.AddMinutes(-5.2),
                Timestamp = DateTime.UtcNow
            };
            _fixture.Navigate(n => n.Navigate<ResultDetailViewModel, ResultDetailParam>(new ResultDetailParam { ResultModel = result, IsFinishedResult = false }));
            var detail = await ShowsText<ResultDetailPage>("Add a comment");
            var screen = Phone.Screen();
            Assert.Contains("== High ==", screen);
            Assert.Contains("200-1000 µg/g", screen);
            Assert.Contains("This test was read 5 minutes after the timer ended.", screen);
            Assert.False(detail.ViewModel.IsFinished);

            // The Back item runs Done: with no result left to upload, the recorded page follows.
            Assert.True(Phone.Tap("Back"), Phone.Screen());
            await ShowsText<ResultRecordedPage>("Your healthcare provider will review your result");
            screen = Phone.Screen();
            Assert.Contains("Your result has been recorded", screen);
            // The clinic's button set (with Repeat test) is hidden for a patient.
            Assert.DoesNotContain("Repeat test", screen);
        }

        [Fact]
        public async Task ResultHistoryListsAlicesResultsAndATapOpensTheResult()
        {
            // TabbedRootViewModel shows a patient's history as a tab.
            _fixture.Navigate(n => n.Navigate<ResultHistoryViewModel>());
            await ShowsText<ResultHistoryPage>("My results");
            Assert.True(Phone.WaitFor("Calprotectin batch, valid", 30), Phone.Screen());
            var screen = Phone.Screen();
            Assert.Contains("Moderate", screen);
            Assert.Contains("Normal", screen);
            Assert.Contains("(pick: Newest first)", screen);

            // ResultHistoryViewModel.ResultDetail: the tapped result, finished.
            Assert.True(Phone.Tap(_fixture.NumberOf("120 µg/g")), Phone.Screen());
            var detail = await ShowsText<ResultDetailPage>("Clinic visit");
            Assert.True(Phone.WaitFor("80-200", 5), Phone.Screen());
            Assert.Contains("This test was read 2 minutes after the timer ended.", Phone.Screen());
            Assert.True(detail.ViewModel.IsFinished);
            Assert.Equal("Clinic visit", detail.ViewModel.Result.Notes);
        }

        [Fact]
        public async Task ProfileShowsThePatientsRows()
        {
            // TabbedRootViewModel's profile tab.
            _fixture.Navigate(n => n.Navigate<ProfileViewModel>());
            await ShowsText<ProfilePage>("My healthcare provider");
            var screen = Phone.Screen();
            Assert.Contains("Personal notes", screen);
            Assert.Contains("<Log out>", screen);

            // A row's tap gesture runs its command: the notifications page opens.
            Assert.True(Phone.Tap("Notifications"), Phone.Screen());
            await ShowsText<NotificationsPage>("Push notifications");
        }

        [Fact]
        public async Task ProfileInformationShowsAlicesDetailsAndSendsTheEditedOnes()
        {
            _fixture.Navigate(n => n.Navigate<ProfileInformationViewModel>());
            await ShowsText<ProfileInformationPage>("alice@example.com");
            var screen = Phone.Screen();
            Assert.Contains("Alice", screen);
            Assert.Contains("Archer", screen);
            Assert.Contains("+44 1632 960001", screen);

            // Edited and saved, the details go to the portal.
            Assert.True(Phone.Tap("Edit"), Phone.Screen());
            Assert.True(Phone.Type(_fixture.NumberOf("{+44 1632 960001}"), "+44 1632 960009"), Phone.Screen());
            Assert.True(Phone.Tap("Save"), Phone.Screen());
            await PhoneFixture.Until(() => { lock (_fixture.Portal.State.Gate) return _fixture.Portal.State.User(1).Telephone == "+44 1632 960009"; }, 20);
            lock (_fixture.Portal.State.Gate)
                Assert.Equal("+44 1632 960009", _fixture.Portal.State.User(1).Telephone);
        }

        [Fact]
        public async Task NotificationsShowsAlicesSettings()
        {
            _fixture.Navigate(n => n.Navigate<NotificationsViewModel>());
            var page = await ShowsText<NotificationsPage>("Push notifications");
            // alice has push notifications off; the email row is the clinic user's.
            Assert.Contains("(switch off)", Phone.Screen());
            Assert.DoesNotContain("Email notifications", Phone.Screen());
            Assert.Contains("<Add next test to calendar>", Phone.Screen());
            Assert.False(page.ViewModel.PushNotificationsEnabled);

            // The switch turns push notifications on: the portal takes it and the session keeps it.
            Assert.True(Phone.Tap(_fixture.NumberOf("(switch off)")), Phone.Screen());
            var session = MvvmCross.Mvx.IoCProvider.Resolve<Ralvolix.Core.Interfaces.ISessionService>();
            await PhoneFixture.Until(() => Phone.Run(() => session.UserData.PushNotifications && !page.ViewModel.IsBusy), 20);
            Assert.True(Phone.Run(() => session.UserData.PushNotifications), Phone.Screen());
            lock (_fixture.Portal.State.Gate)
                Assert.True(_fixture.Portal.State.User(1).PushNotifications);
            Assert.Contains("(switch on)", Phone.Screen());
            Assert.DoesNotContain("Update failed", Phone.Screen());
        }

        [Fact]
        public async Task PersonalNotesAreSavedEditedAndDeleted()
        {
            _fixture.Navigate(n => n.Navigate<PersonalNotesViewModel>());
            var page = await ShowsText<PersonalNotesPage>("Save note");
            // The notes load as the page appears; Save does nothing while they are loading.
            await PhoneFixture.Until(() => Phone.Run(() => page.ViewModel.LoadNotesNotifyTask?.TaskCompleted.IsCompleted == true && !page.ViewModel.IsLoading), 20);
            var note = "Felt fine " + Guid.NewGuid().ToString("N").Substring(0, 6);
            Assert.True(Phone.Type(_fixture.NumberOf("{"), note), Phone.Screen());
            Assert.True(Phone.Tap("Save note"), Phone.Screen());
            // Saved, the note leaves the editor for the list under "Your notes".
            Assert.True(Phone.WaitFor("Your notes", 20), Phone.Screen());
            Assert.True(Phone.WaitFor("{__}", 20), Phone.Screen());
            Assert.Contains(note, Phone.Screen());

            // Tapped, the note's swipe items open: edited, it is saved in place of the old text.
            Assert.True(Phone.Tap(note), Phone.Screen());
            Assert.True(Phone.Tap("edit_icon"), Phone.Screen());
            Assert.True(Phone.WaitFor("{" + note + "}"), Phone.Screen());
            Assert.True(Phone.Type(_fixture.NumberOf("{" + note + "}"), note + ", slept well"), Phone.Screen());
            Assert.True(Phone.Tap("Save note"), Phone.Screen());
            Assert.True(Phone.WaitFor("{__}", 20), Phone.Screen());
            Assert.Contains(note + ", slept well", Phone.Screen());

            // Deleted, it is gone from the notes that the page loads again.
            Assert.True(Phone.Tap(note), Phone.Screen());
            Assert.True(Phone.Tap("delete_icon"), Phone.Screen());
            Assert.True(Phone.WaitFor("Delete note?"), Phone.Screen());
            Assert.True(Phone.Tap("Delete"), Phone.Screen());
            _fixture.Navigate(n => n.Navigate<PersonalNotesViewModel>());
            page = await ShowsText<PersonalNotesPage>("Save note");
            await PhoneFixture.Until(() => Phone.Run(() => page.ViewModel.LoadNotesNotifyTask?.TaskCompleted.IsCompleted == true && !page.ViewModel.IsLoading), 20);
            Assert.DoesNotContain(note, Phone.Screen());
        }

        [Fact]
        public async Task HealthcareShowsAlicesClinicWhoseRowsCallWriteToAndFindIt()
        {
            _fixture.Navigate(n => n.Navigate<HealthcareViewModel>());
            await ShowsText<HealthcarePage>("Dr. Carol Clark");
            var screen = Phone.Screen();
            Assert.Contains("+44 1632 960100", screen);
            Assert.Contains("1 Clinic Road, Leeds", screen);

            // The clinic's rows call, write to and find the clinic with the phone's own apps.
            var log = await PhoneFixture.Logged(() =>
            {
                foreach (var row in new[] { "+44 1632 960100", "Email", "1 Clinic Road, Leeds" })
                    Assert.True(Phone.Tap(_fixture.NumberOf(row)), Phone.Screen());
                return Task.Delay(500);
            });
            Assert.Contains("PhoneDialer: would call +44 1632 960100", log);
            Assert.Contains("Email: would compose to [clinic@example.com]", log);
            Assert.Contains("Launcher: would open geo:0,0?q=1%20Clinic%20Road%2C%20Leeds", log);
        }

        [Fact]
        public async Task SupportTutorialAndRegulatoryInfoShowTheirTexts()
        {
            // ProfileViewModel's help row.
            _fixture.Navigate(n => n.Navigate<SupportViewModel>());
            await ShowsText<SupportPage>("<Licence agreement>");
            Assert.Contains("<Regulatory information>", Phone.Screen());

            // SupportViewModel's tutorial button.
            _fixture.Navigate(n => n.Navigate<TutorialViewModel>());
            await ShowsText<TutorialPage>("<Watch the calprotectin tutorial>");

            // SupportViewModel's regulatory button: the versions come from the portal.
            _fixture.Navigate(n => n.Navigate<RegulatoryInfoViewModel>());
            await ShowsText<RegulatoryInfoPage>("Ralvolix calprotectin app");
            Assert.True(Phone.WaitFor("1.2.3"), Phone.Screen());
            Assert.Contains("Local", Phone.Screen());
        }

        [Fact]
        public async Task EulaAndPrivacyPolicyShowTheirPolicyToRead()
        {
            // SupportViewModel's policy buttons: read only.
            var eulaUrl = "http://127.0.0.1:5180/policies/eula";
            _fixture.Navigate(n => n.Navigate<EulaViewModel, PolicyParam>(new PolicyParam { Url = eulaUrl, ReadOnly = true }));
            var eula = await _fixture.Shown<EulaPage>();
            Assert.True(eula != null, Phone.Screen());
            Assert.Equal(eulaUrl, Phone.Run(() => WebViewUrl(eula)));
            Assert.True(Phone.WaitFor("<back_arrow>"), Phone.Screen());
            Assert.DoesNotContain("<Accept>", Phone.Screen());

            var privacyUrl = "http://127.0.0.1:5180/policies/privacy";
            _fixture.Navigate(n => n.Navigate<PrivacyPolicyViewModel, PolicyParam>(new PolicyParam { Url = privacyUrl, ReadOnly = true }));
            var privacy = await ShowsText<PrivacyPolicyPage>("Privacy policy");
            Assert.Equal(privacyUrl, Phone.Run(() => WebViewUrl(privacy)));
            Assert.DoesNotContain("<Accept>", Phone.Screen());

            // Its back button (a Clicked handler) closes the policy that is only read.
            Assert.True(Phone.Tap("back_arrow"), Phone.Screen());
            await PhoneFixture.Until(() => !(Phone.CurrentPage is PrivacyPolicyPage), 20);
            Assert.IsNotType<PrivacyPolicyPage>(Phone.CurrentPage);
        }

        private static string WebViewUrl(Page page)
        {
            var webView = Xamarin.Forms.Platform.Android.FormsHost.Descendants(page).OfType<WebView>().FirstOrDefault();
            return (webView?.Source as UrlWebViewSource)?.Url;
        }
    }
}
