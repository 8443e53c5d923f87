/*
 * Tests on the phone that share a PhoneFixture through the "Phone" collection. The first test
 * checks that the portal holds the push token the app sent at sign-in. It then pushes a message
 * and finds it in the notification shade. Tapping it must reach the running activity through
 * OnNewIntent. A data-only message is then replayed through NotificationReception with no activity
 * left, and tapping it must reopen the app still signed in on Home. The second test counts
 * reminders in calendar.json, adds one from the notifications screen, then denies CalendarWrite
 * and checks that the count stays the same.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Ralvolix.Core.ViewModels.Notifications;
using Ralvolix.UI.Pages;
using Xunit;

namespace Device.Pages.Tests
{
    /// <summary>Push messages that reach the phone, and the reminder of the next test in its calendar.</summary>
    [Collection("Phone")]
    public class RemindersAndMessagesTests
    {
        /// <summary>
        /// Injected by xUnit. Every member below reaches the phone and the portal through it.
        /// </summary>
        private readonly PhoneFixture _fixture;

        public RemindersAndMessagesTests(PhoneFixture fixture)
        {
            _fixture = fixture;
        }

        private Phone Phone => _fixture.Phone;

        [Fact]
        public async Task APushMessageIsShownOnTheAppsChannelToThePhoneWhoseTokenWasSentAtSignIn()
        {
            // Portal state is read under its Gate lock, as every portal access in these tests is.
            // User 1 must already hold the app's shared push token, or the push below would have
            // no phone to reach.
            lock (_fixture.Portal.State.Gate)
                Assert.Contains(_fixture.Portal.State.User(1).PushTokens, p => p.Token == Ralvolix.Core.Data.Shared.PushNotificationToken);

            Assert.True(Phone.Push("Test due", "Time for your calprotectin test"));
            // Single requires exactly one active notification with this title. A leftover
            // notification with the same title would fail here rather than be silently picked.
            var shown = NotificationShade.Active.Single(n => n.Notification.Extras.GetString(Notification.ExtraTitle) == "Test due");
            Assert.Equal("Time for your calprotectin test", shown.Notification.Extras.GetString(Notification.ExtraText));
            // The message must be posted on the app's own general channel constant.
            Assert.Equal(Ralvolix.Droid.Constants.GeneralAndroidConstants.ChannelId, shown.Notification.ChannelId);

            // Tapped, it is handed to the app's activity.
            var log = await PhoneFixture.Logged(() =>
            {
                Phone.Run(() => NotificationShade.Tap(shown.Id));
                Phone.Run(() => { });
                return Task.CompletedTask;
            });
            // The captured log shows that the tap reached the activity as a new intent.
            Assert.Contains("OnNewIntent Called", log);

            // A message that brings its text as data, tapped with the app closed, opens the app,
            // and the user stays signed in.
            Phone.Run(() => new Ralvolix.Droid.NotificationReception().HandleIntent(new Android.Content.Intent(Firebase.Messaging.FirebaseMessagingService.ActionReceive)
                .PutExtra("title", "Test due").PutExtra("body", "Time for your calprotectin test")));
            // Back closes the activity. The next assertion requires no activity to remain, so the
            // following tap has to start the app anew.
            Phone.Back();
            Assert.Empty(Phone.Run(() => ActivityHost.Activities.ToArray()));
            // The data message must have produced the only active notification, because the
            // earlier one was already tapped away.
            Phone.Run(() => NotificationShade.Tap(NotificationShade.Active.Single().Id));
            // Waits, with a limit of 10, for the tap to bring up an activity.
            await PhoneFixture.Until(() => Phone.Run(() => ActivityHost.Activities.Count) > 0, 10);
            await Task.Delay(3000);
            // The session comes from the MvvmCross container. It must still be signed in after the
            // app was reopened from the notification.
            Assert.True(MvvmCross.Mvx.IoCProvider.Resolve<Ralvolix.Core.Interfaces.ISessionService>().LoggedIn);
            Assert.StartsWith("[[1] Home", Phone.Screen());
        }

        [Fact]
        public async Task TheNextTestsReminderGoesIntoThePhonesCalendarOnlyWithThePermission()
        {
            // The reminders file sits in the ESSENTIALS_APPDATA folder. Path.Combine throws if
            // that variable is unset.
            var calendar = Path.Combine(Environment.GetEnvironmentVariable("ESSENTIALS_APPDATA"), "calendar.json");

            // Splitting on the reminder title gives one more part than there are occurrences. Text
            // holding two reminders splits into 3 parts, so the count is 2. A missing file counts
            // as 0.
            int Reminders() => File.Exists(calendar) ? File.ReadAllText(calendar).Split("Next Calprotectin test").Length - 1 : 0;

            _fixture.Navigate(n => n.Navigate<NotificationsViewModel>());
            await _fixture.Shown<NotificationsPage>();
            // The count before the tap is kept, so the test holds whatever earlier runs left in
            // the file.
            var before = Reminders();
            Assert.True(Phone.Tap("Add next test to calendar"), Phone.Screen());
            Assert.True(Phone.WaitFor("Select a test type"), Phone.Screen());
            Assert.True(Phone.Tap("Calprotectin"), Phone.Screen());
            Assert.True(Phone.WaitFor("The reminder was added to your calendar."), Phone.Screen());
            Assert.Equal(before + 1, Reminders());
            // Closing the success dialog lets the next tap reach the button again.
            Assert.True(Phone.Tap("OK"), Phone.Screen());

            // Without the calendar permission nothing is written and no success is shown.
            Environment.SetEnvironmentVariable("ESSENTIALS_DENIED_PERMISSIONS", "CalendarWrite");
            // The finally block clears the denial, so later tests get the calendar permission
            // back.
            try
            {
                Assert.True(Phone.Tap("Add next test to calendar"), Phone.Screen());
                Assert.True(Phone.WaitFor("Select a test type"), Phone.Screen());
                Assert.True(Phone.Tap("Calprotectin"), Phone.Screen());
                // A limit of 3 keeps the expected absence of the message short.
                Assert.False(Phone.WaitFor("The reminder was added to your calendar.", 3), Phone.Screen());
                // Still one more reminder than at the start: the denied try added none.
                Assert.Equal(before + 1, Reminders());
            }
            finally
            {
                // Setting null removes the variable.
                Environment.SetEnvironmentVariable("ESSENTIALS_DENIED_PERMISSIONS", null);
            }
        }
    }
}
