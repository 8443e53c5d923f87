/*
 * Drives the app's screens through their view models on a test harness whose presenter records
 * every view model it shows, and checks that record after each step. Start-up and navigation go on
 * in background tasks, so the helpers poll the presenter until the wanted screen has appeared
 * rather than checking right away. Each test starts its own harness, and the class belongs to the
 * Portal collection, so xUnit runs it one test at a time against the shared portal. Two tests
 * change the process-wide ESSENTIALS_APP_VERSION variable and put the old value back in a finally
 * block, so later tests see it unchanged.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Ralvolix.Core.Data;
using Ralvolix.Core.Interfaces;
using Ralvolix.Core.ViewModels.Base;
using Ralvolix.Core.ViewModels.Buffer;
using Ralvolix.Core.ViewModels.ForgotPassword;
using Ralvolix.Core.ViewModels.Home;
using Ralvolix.Core.ViewModels.Login;
using Ralvolix.Core.ViewModels.Onboarding;
using Ralvolix.Core.ViewModels.PatientSelection;
using Ralvolix.Core.ViewModels.PinEntry;
using Ralvolix.Core.ViewModels.Policy;
using Ralvolix.Core.ViewModels.Profile;
using Ralvolix.Core.ViewModels.ResultHistory;
using Ralvolix.Core.ViewModels.Startup;
using Ralvolix.Core.ViewModels.Tabbed;
using Xunit;

namespace Ralvolix.Core.Tests
{
    /// <summary>
    /// The screens from start-up to the tabs, driven through their view models as the pages drive them.
    /// </summary>
    [Collection("Portal")]
    public class ScreenTestsA
    {
        /// <summary>
        /// Gives each call a fresh path, so harnesses that share no path share no stored state. The
        /// first test passes the same path to two harnesses so that the second launch reads what
        /// the first one stored.
        /// </summary>
        private static string NewAppData() => Path.Combine(Path.GetTempPath(), "ralvolix-core-tests-" + Guid.NewGuid());

        /// <summary>Waits until the condition holds; start-up works on a background task.</summary>
        private static async Task Until(Func<bool> condition, int seconds = 15)
        {
            // Until never throws on timeout; after the deadline it just returns, and the caller's
            // next assertion reports the failure. With the 15-second default and 20 ms steps, that
            // is about 750 checks.
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition() && DateTime.UtcNow < end)
                await Task.Delay(20);
        }

        /// <summary>
        /// Waits until at least count view models of type T have been shown, then returns the most
        /// recent one. ToArray copies the list before it is filtered, so the count is taken over a
        /// snapshot while start-up may still be adding to it.
        /// </summary>
        private static async Task<T> Shown<T>(CoreHarness app, int count = 1)
        {
            await Until(() => app.Presenter.Shown.ToArray().OfType<T>().Count() >= count);
            return app.Presenter.Last<T>();
        }

        /// <summary>The app's start: the start view model is shown and its page appears.</summary>
        private static async Task<StartupViewModel> Launch(CoreHarness app)
        {
            // StartAsync leaves the start view model as the newest one shown. Its checks only
            // begin when ViewAppeared is called, just as a page would call it on appearing.
            await app.Resolve<IMvxAppStart>().StartAsync();
            var startup = app.Presenter.Last<StartupViewModel>();
            startup.ViewAppeared();
            return startup;
        }

        /// <summary>Taps the digits on the keypad as the page does, only while the command can execute.</summary>
        private static async Task Tap(PinEntryViewModel pin, string digits)
        {
            foreach (var digit in digits.Select(d => d.ToString()))
            {
                // Fails the test if the keypad is disabled, rather than running a command the page
                // would not let the user tap.
                Assert.True(pin.NumberTappedCommand.CanExecute(digit));
                await pin.NumberTappedCommand.ExecuteAsync(digit);
            }
        }

        /// <summary>
        /// Signs in without calling ViewAppeared, so the start-up flow does not move on. The local
        /// database and the user's data are then prepared, so screens that read them can be opened
        /// directly by navigation.
        /// </summary>
        private static async Task<CoreHarness> SignedIn(string user, string password)
        {
            var app = CoreHarness.Start();
            Assert.Equal(LoginStatus.Success, (await app.SignIn(user, password)).Status);
            await app.Resolve<ISqliteConnectionFactory>().Init();
            await app.Resolve<IPatientService>().SyncCurrentUserInfo();
            return app;
        }

        [Fact]
        public async Task AFirstLaunchShowsTheOnboardingAndALaterSignedOutLaunchTheLogin()
        {
            // The path is shared by both harnesses below, so the second launch sees that the app
            // has been used before.
            var appData = NewAppData();

            var first = CoreHarness.Start(appData);
            await Launch(first);
            await Shown<OnboardingViewModel>(first);
            // On a first launch only the onboarding is expected, and no login screen.
            Assert.Empty(first.Presenter.Shown.OfType<LoginViewModel>());

            // Signed in once, then signed out: the next launch is not the first.
            await first.SignIn("alice", "alice-pass-1");
            // Ending the session leaves the stored record of the earlier sign-in on disk, so the
            // next launch is not treated as the first.
            first.Resolve<ISessionService>().EndSession();

            var second = CoreHarness.Start(appData);
            await Launch(second);
            await Shown<LoginViewModel>(second);
            Assert.Empty(second.Presenter.Shown.OfType<OnboardingViewModel>());
        }

        [Fact]
        public async Task ASignedInPatientWithAcceptedPoliciesGoesThroughTheBufferToTheTabs()
        {
            var app = CoreHarness.Start();
            await app.SignIn("alice", "alice-pass-1");

            // The login shows the start-up screen again, whose page then appears.
            app.Presenter.Last<StartupViewModel>().ViewAppeared();

            // The patient has already accepted the policies, so start-up goes straight to the
            // buffer without showing the EULA or the privacy policy.
            var buffer = await Shown<BufferViewModel>(app);
            Assert.Empty(app.Presenter.Shown.OfType<EulaViewModel>());
            Assert.Empty(app.Presenter.Shown.OfType<PrivacyPolicyViewModel>());

            // The buffer only continues to the tabs once its page appears.
            buffer.ViewAppeared();

            await Shown<TabbedRootViewModel>(app);
            Assert.IsType<TabbedRootViewModel>(app.Presenter.Shown.Last());
        }

        [Fact]
        public async Task AnUnsupportedAppVersionStopsAtTheMandatoryUpdate()
        {
            var app = CoreHarness.Start();
            await app.SignIn("alice", "alice-pass-1");
            var startup = app.Presenter.Last<StartupViewModel>();
            BaseConfirmAction update = null;
            var shownAtUpdate = -1;
            // The handler is attached before ViewAppeared so the request cannot be raised before
            // anyone is listening. It records how many screens had been shown at that moment.
            startup.MandatoryUpdateInteraction.Requested += (_, e) =>
            {
                shownAtUpdate = app.Presenter.Shown.Count;
                update = e.Value;
            };

            var version = Environment.GetEnvironmentVariable("ESSENTIALS_APP_VERSION");
            // Setting version 0.1.0 makes start-up raise the mandatory update request checked
            // below. The old value is restored in finally even if the wait throws.
            Environment.SetEnvironmentVariable("ESSENTIALS_APP_VERSION", "0.1.0");
            try
            {
                startup.ViewAppeared();
                await Until(() => update != null);
            }
            finally
            {
                Environment.SetEnvironmentVariable("ESSENTIALS_APP_VERSION", version);
            }

            Assert.NotNull(update);
            Assert.NotNull(update.ConfirmCallback);
            // Nothing further was shown after the request, and the start screen is still the last
            // one shown: start-up stops at the update.
            Assert.Equal(shownAtUpdate, app.Presenter.Shown.Count);
            Assert.Same(startup, app.Presenter.Shown.Last());
        }

        [Fact]
        public async Task AnOlderAppVersionIsOfferedTheUpdateAndStartsOnOnceItsPageIsOpened()
        {
            var app = CoreHarness.Start();
            await app.SignIn("alice", "alice-pass-1");
            var startup = app.Presenter.Last<StartupViewModel>();
            BaseConfirmAction update = null;
            startup.OptionalUpdateInteraction.Requested += (_, e) => update = e.Value;

            var version = Environment.GetEnvironmentVariable("ESSENTIALS_APP_VERSION");
            // Version 0.9.5 raises the optional update request instead of the mandatory one.
            Environment.SetEnvironmentVariable("ESSENTIALS_APP_VERSION", "0.9.5");
            try
            {
                startup.ViewAppeared();
                await Until(() => update != null);
            }
            finally
            {
                Environment.SetEnvironmentVariable("ESSENTIALS_APP_VERSION", version);
            }

            Assert.NotNull(update);
            // Confirming the optional update lets start-up carry on, and the buffer is shown next.
            update.ConfirmCallback(true);
            await Shown<BufferViewModel>(app);
        }

        [Fact]
        public async Task AnEmptyFieldIsRefusedAndMarkedInvalid()
        {
            var app = CoreHarness.Start();

            // With both fields empty the sign-in fails with the no-account message, and both
            // fields are marked invalid.
            var empty = await app.SignIn("", "");

            Assert.Equal(LoginStatus.Failed, empty.Status);
            Assert.Equal("No account was found for this username", empty.ErrorMessage);
            Assert.False(empty.Username.IsValid);
            Assert.False(empty.Password.IsValid);

            // With only the username filled in, just the password field is marked invalid, and no
            // session is started.
            var noPassword = await app.SignIn("alice", "");

            Assert.Equal(LoginStatus.Failed, noPassword.Status);
            Assert.True(noPassword.Username.IsValid);
            Assert.False(noPassword.Password.IsValid);
            Assert.False(app.Resolve<ISessionService>().LoggedIn);
        }

        [Fact]
        public async Task AForgottenPasswordIsSentForAUsernameButNotForAnEmptyOne()
        {
            var app = CoreHarness.Start();
            await app.Resolve<IMvxNavigationService>().Navigate<LoginViewModel>();

            await app.Presenter.Last<LoginViewModel>().ForgotPasswordCommand.ExecuteAsync();
            var empty = app.Presenter.Last<ForgotPasswordViewModel>();
            // Submitting an empty username sends nothing: the status stays Default and the field
            // is marked invalid.
            await empty.SubmitCommand.ExecuteAsync();

            Assert.Equal(PasswordResetStatus.Default, empty.Status);
            Assert.False(empty.Username.IsValid);

            // Asking again opens a new forgot-password view model rather than reusing the first
            // one.
            await app.Presenter.Last<LoginViewModel>().ForgotPasswordCommand.ExecuteAsync();
            var forgot = app.Presenter.Last<ForgotPasswordViewModel>();
            Assert.NotSame(empty, forgot);
            forgot.Username.Value = "alice";
            await forgot.SubmitCommand.ExecuteAsync();

            Assert.Equal(PasswordResetStatus.Sent, forgot.Status);
            Assert.True(forgot.Username.IsValid);
        }

        [Fact]
        public async Task AClinicUserCreatesConfirmsAndThenEntersAPin()
        {
            var app = CoreHarness.Start();
            await app.SignIn("clinic", "clinic-pass-1");
            app.Presenter.Last<StartupViewModel>().ViewAppeared();
            // A clinic user with no PIN yet is shown the keypad in Create mode.
            var create = await Shown<PinEntryViewModel>(app);
            Assert.Equal(PinMode.Create, create.Mode);

            // Six digits move the keypad from Create to Confirm and clear the digits.
            await Tap(create, "135792");
            Assert.Equal(PinMode.Confirm, create.Mode);
            Assert.Empty(create.Pin);

            await Tap(create, "246801");
            // A confirmation that differs keeps the keypad in Confirm with NoMatch, and the tabs
            // are not shown.
            Assert.Equal((PinMode.Confirm, PinError.NoMatch), (create.Mode, create.Error));
            Assert.Empty(app.Presenter.Shown.OfType<TabbedRootViewModel>());

            await Tap(create, "135792");
            await Shown<TabbedRootViewModel>(app);
            // A matching confirmation stores the PIN in the session and opens the tabs.
            Assert.Equal("135792", app.Resolve<ISessionService>().GetSecurityPin());

            // The next time the PIN is asked for, it is entered.
            await app.Resolve<IMvxNavigationService>().Navigate<PinEntryViewModel>();
            var entry = app.Presenter.Last<PinEntryViewModel>();
            // A PIN is now stored, so a new keypad opens in Entry mode.
            Assert.Equal(PinMode.Entry, entry.Mode);

            await Tap(entry, "975310");
            // A wrong PIN reports NotRecognised and shows nothing new; the tabs were shown only
            // once so far.
            Assert.Equal(PinError.NotRecognised, entry.Error);
            Assert.Single(app.Presenter.Shown.OfType<TabbedRootViewModel>());

            await Tap(entry, "135792");
            // The right PIN opens the tabs a second time.
            await Shown<TabbedRootViewModel>(app, 2);
            Assert.Equal(2, app.Presenter.Shown.OfType<TabbedRootViewModel>().Count());
        }

        [Fact]
        public async Task AnEasyPinIsRefusedWithAPopupThatClearsIt()
        {
            var app = await SignedIn("clinic", "clinic-pass-1");
            await app.Resolve<IMvxNavigationService>().Navigate<PinEntryViewModel>();
            var pin = app.Presenter.Last<PinEntryViewModel>();
            BaseConfirmAction popup = null;
            pin.EasyPinInteraction.Requested += (_, e) => popup = e.Value;

            // Two distinct digits at most, or a run up or down (a run may wrap through 9 to 0).
            var easy = new[] { "112112", "777777", "345678", "987654", "098765", "567890" };
            var accepted = new System.Collections.Generic.List<string>();
            foreach (var candidate in easy)
            {
                // Cleared before each try, so a popup raised for an earlier candidate cannot count
                // for this one.
                popup = null;
                await Tap(pin, candidate);
                // A candidate counts as accepted if no popup was raised or the keypad left Create
                // mode; the loop stops at the first such candidate.
                if (popup == null || pin.Mode != PinMode.Create)
                {
                    // Accepted: the keypad has moved on to confirming it.
                    accepted.Add(candidate);
                    break;
                }

                // Confirming the popup clears the digits for another try.
                popup.ConfirmCallback(true);
                // Confirming the popup must leave the keypad empty before the next candidate is
                // tapped.
                Assert.Empty(pin.Pin);
            }

            // No candidate may have been accepted.
            Assert.Empty(accepted);
        }

        [Theory]
        [InlineData("alice", "alice-pass-1", typeof(ResultHistoryViewModel))]
        [InlineData("clinic", "clinic-pass-1", typeof(PatientSelectionViewModel))]
        public async Task TheTabsShowTheRootsOfTheUserType(string user, string password, Type history)
        {
            var app = await SignedIn(user, password);
            await app.Resolve<IMvxNavigationService>().Navigate<TabbedRootViewModel>();
            var tabs = app.Presenter.Last<TabbedRootViewModel>();
            // Only the view models shown after this count are compared, so screens from earlier
            // navigation do not count.
            var before = app.Presenter.Shown.Count;

            await tabs.ShowInitialViewModelsCommand.ExecuteAsync();

            var roots = app.Presenter.Shown.Skip(before).Select(vm => vm.GetType()).OrderBy(t => t.Name);
            // Both lists are sorted by type name, so the tabs may be shown in any order. A patient
            // gets the result history as the second root, and a clinic user gets the patient
            // selection.
            Assert.Equal(new[] { typeof(HomeViewModel), history, typeof(ProfileViewModel) }.OrderBy(t => t.Name), roots);
        }
    }
}
