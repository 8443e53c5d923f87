/*
 * Tests of the screens after sign-in, run through their view models inside a CoreHarness against
 * the shared portal. Each test builds a fresh harness with SignedIn and navigates through
 * MvvmCross. Shown then waits until the harness presenter has recorded a view model of the wanted
 * type. Assertions check both what the view model exposes and what the portal state now holds,
 * always read under State.Gate. Tests that change a portal user's fields put them back in finally,
 * because every test in the "Portal" collection sees the same portal data.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using DalvoVio.Imaging.Models;
using MvvmCross;
using MvvmCross.Navigation;
using Portal;
using Ralvolix.Core.Data;
using Ralvolix.Core.Enums;
using Ralvolix.Core.Interfaces;
using Ralvolix.Core.Models;
using Ralvolix.Core.Services;
using Ralvolix.Core.ViewModels.Base;
using Ralvolix.Core.ViewModels.Instructions;
using Ralvolix.Core.ViewModels.Login;
using Ralvolix.Core.ViewModels.Notifications;
using Ralvolix.Core.ViewModels.PatientSelection;
using Ralvolix.Core.ViewModels.PersonalNotes;
using Ralvolix.Core.ViewModels.Profile;
using Ralvolix.Core.ViewModels.ProfileInformation;
using Ralvolix.Core.ViewModels.ResultDetail;
using Ralvolix.Core.ViewModels.ResultHistory;
using Ralvolix.Core.ViewModels.ResultRecorded;
using Ralvolix.Core.ViewModels.TestSelection;
using Xamarin.CommunityToolkit.ObjectModel;
using Xunit;

namespace Ralvolix.Core.Tests
{
    /// <summary>
    /// The screens after sign-in, driven through their view models as the pages drive them.
    /// </summary>
    [Collection("Portal")]
    public class ScreenTestsB
    {
        /// <summary>
        /// Shared portal whose State the tests read and change.
        /// </summary>
        private readonly PortalFixture _portal;

        public ScreenTestsB(PortalFixture portal)
        {
            _portal = portal;
        }

        #region Helpers

        /// <summary>What the start-up screen does once a user is signed in.</summary>
        private static async Task<CoreHarness> SignedIn(string username, string password)
        {
            // Signs in first, then initialises the local database, then syncs user info and
            // batches, in this order.
            var app = CoreHarness.Start();
            await app.SignIn(username, password);
            await app.Resolve<ISqliteConnectionFactory>().Init();
            await app.Resolve<IPatientService>().SyncCurrentUserInfo();
            await app.Resolve<IBatchService>().SyncLocalBatches();
            return app;
        }

        /// <summary>
        /// Resolved on every access rather than stored, so no navigation service is held from one
        /// harness to the next.
        /// </summary>
        private static IMvxNavigationService Navigation => Mvx.IoCProvider.Resolve<IMvxNavigationService>();

        /// <summary>Polls until the condition holds or the time is up; the asserts that follow say what is wrong.</summary>
        private static async Task<bool> Until(Func<bool> condition, int timeoutMs = 10000)
        {
            // The condition is checked before any wait, so one that already holds returns at once.
            // Otherwise it is polled every 20 ms. With the default 10000 ms that is about 500
            // polls before false is returned. Some callers assert the result, and others ignore it
            // and let later asserts report the failure.
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                if (clock.ElapsedMilliseconds > timeoutMs)
                    return false;
                await Task.Delay(20);
            }
            return true;
        }

        private static async Task<T> Shown<T>(CoreHarness app)
        {
            // Works on ToArray copies of the presenter's list. Last picks the most recent view
            // model of type T. If the wait timed out with none shown, Last throws
            // InvalidOperationException.
            await Until(() => app.Presenter.Shown.ToArray().OfType<T>().Any());
            return app.Presenter.Shown.ToArray().OfType<T>().Last();
        }

        private UserRecord PortalUser(string username)
        {
            // Single throws on a missing or duplicated username. The record returned is the
            // portal's own, so assigning to it changes portal state.
            lock (_portal.State.Gate)
                return _portal.State.Data.Users.Single(u => u.Username == username);
        }

        /// <summary>
        /// Accepts a JSON number or a numeric string. For example, 7 and "7" both give 7, while
        /// "x", an object, an array or a null node give null.
        /// </summary>
        private static int? Int(JsonNode node) =>
            node is JsonValue v ? (v.TryGetValue<int>(out var i) ? i : int.TryParse(v.ToString(), out i) ? i : null) : null;

        /// <summary>
        /// Reads a string date as UTC. A value with no zone is assumed UTC and returned with Kind
        /// Utc. GetValue throws if the node is not a string.
        /// </summary>
        private static DateTime Date(JsonNode node) =>
            DateTime.Parse(node.GetValue<string>(), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);

        /// <summary>The ids of the portal's first history page for a patient, in the given order.</summary>
        private (List<int> FirstPage, int Count) PortalHistory(int userId, bool oldestFirst)
        {
            lock (_portal.State.Gate)
            {
                // A result counts for the user whether the id matches it as patient or as user.
                var visible = _portal.State.Data.Results
                    .Where(r => Int(r["patient_id"]) == userId || Int(r["user_id"]) == userId)
                    .Select(r => (Id: Int(r["id"]).Value, Date: Date(r["date"])))
                    .ToList();
                // Ties on date are broken by id in the same direction. Two results with the same
                // date therefore always come out in one fixed order.
                var ordered = oldestFirst
                    ? visible.OrderBy(r => r.Date).ThenBy(r => r.Id)
                    : visible.OrderByDescending(r => r.Date).ThenByDescending(r => r.Id);
                // The first five ids form the first page. Count covers every visible result, not
                // only that page.
                return (ordered.Take(5).Select(r => r.Id).ToList(), visible.Count);
            }
        }


        #endregion

        // 1. Patient selection

        [Fact]
        public async Task AClinicUserSearchesPatientsAndTheChosenOneGoesOnIntoTheTest()
        {
            // A clinic user starting a test is sent to patient selection first.
            var app = await SignedIn("clinic", "clinic-pass-1");
            await app.Resolve<IStartTestService>().StartTest(new ApplicationResultModel());
            var selection = await Shown<PatientSelectionViewModel>(app);
            // Every selection confirmation is answered yes.
            selection.SelectedInteraction.Requested += (_, e) => e.Value(true);

            selection.ViewAppeared();
            // Waits until the list is loaded and no refresh is running.
            Assert.True(await Until(() => selection.FilteredPatients != null && !selection.ListViewRefreshing));
            // Sorted before comparing, so the screen's own order does not matter.
            Assert.Equal(new[] { "alice", "bob" }, selection.FilteredPatients.Select(p => p.UserName).OrderBy(n => n));

            // "arch" is not part of the username alice, but her portal last name is Archer. "BOB"
            // then matches bob in another case. Search therefore covers more than the username and
            // ignores case.
            selection.SearchText = "arch";
            selection.SearchPatientsCommand.Execute(null);
            Assert.Equal(new[] { "alice" }, selection.FilteredPatients.Select(p => p.UserName));
            selection.SearchText = "BOB";
            selection.SearchPatientsCommand.Execute(null);
            Assert.Equal(new[] { "bob" }, selection.FilteredPatients.Select(p => p.UserName));

            // Alice has one test type, so the flow goes past test selection to the instructions.
            selection.SearchText = "Alice";
            selection.SearchPatientsCommand.Execute(null);
            selection.ItemTappedCommand.Execute(selection.FilteredPatients.Single());

            await Shown<InstructionViewModel>(app);
            // The tapped patient's id was put on the result model.
            Assert.Equal(1, selection.ResultModel.PatientId);
            var saved = app.Resolve<IRestoreFlowService>().GetSavedFlowState();
            // The saved flow state is what a restart resumes from: the dynamic stages step, with
            // patient 1, CALE and a clinical source.
            Assert.Equal((FlowSteps.DynamicStages, 1, "CALE", ResultSource.Clinical),
                (saved.FlowStep, saved.ResultModel.PatientId, saved.ResultModel.TestName, saved.ResultModel.ResultSource));
        }

        // 2. Test selection

        [Fact]
        public async Task APatientWithTwoTestTypesChoosesOneAndTheTestGoesOnWithIt()
        {
            var alice = PortalUser("alice");
            var fobt = new TestTypeRecord
            {
                TestTypeId = 2, TestTypeName = "FOBT", TestTypeProductId = "FOBT", ModerateThreshold = 50, HighThreshold = 150,
                ShowResults = true, FrequencyNumber = 1, FrequencyUnit = 1
            };
            // Inserting at index 0 puts FOBT first, which the options order below must reflect.
            lock (_portal.State.Gate)
                alice.TestTypes.Insert(0, fobt);
            try
            {
                var app = await SignedIn("alice", "alice-pass-1");
                await app.Resolve<IStartTestService>().StartTest(new ApplicationResultModel());

                var selection = await Shown<TestSelectionViewModel>(app);
                Assert.Equal(new[] { "FOBT", "CALE" }, selection.TestTypeOptions.Select(t => t.ProductId));
                // Index 1 is CALE, the second option.
                selection.SelectedTestType = selection.TestTypeOptions[1];
                selection.ContinueCommand.Execute();

                await Shown<InstructionViewModel>(app);
                var saved = app.Resolve<IRestoreFlowService>().GetSavedFlowState();
                // TestTypeId 1 is CALE's. The thresholds are CALE's 80 and 200, not FOBT's 50 and
                // 150.
                Assert.Equal((FlowSteps.DynamicStages, "CALE", 1), (saved.FlowStep, saved.ResultModel.TestName, saved.ResultModel.TestTypeId));
                // The thresholds are the chosen test type's.
                Assert.Equal((80.0, 200.0), (saved.ResultModel.PatientParameters.ModerateThreshold, saved.ResultModel.PatientParameters.HighThreshold));
            }
            finally
            {
                // Removed again, so other tests see the user with her single test type.
                lock (_portal.State.Gate)
                    alice.TestTypes.Remove(fobt);
            }
        }

        // 3. Result history

        [Fact]
        public async Task TheHistoryListsPortalAndPendingResultsInTheChosenOrder()
        {
            var app = await SignedIn("alice", "alice-pass-1");
            // The Guid makes the note unique, so the pending result can be found among rows from
            // earlier runs.
            var note = "pending " + Guid.NewGuid();
            await app.StoredResult(note);

            // The history tab of a patient.
            await Navigation.Navigate<ResultHistoryViewModel>();
            var history = await Shown<ResultHistoryViewModel>(app);
            Assert.True(await Until(() => history.Results.Count > 0 && !history.IsBusy));

            var newest = PortalHistory(1, oldestFirst: false);
            Assert.Equal(newest.Count, history.TotalRemoteResultCount);
            // Uploaded rows must match the portal's first page id for id and in order.
            Assert.Equal(newest.FirstPage, history.Results.Where(r => r.IsUploaded).Select(r => r.RemoteId));
            Assert.Contains(history.Results, r => r.Notes == note && !r.IsUploaded);
            // The whole list, pending result included, is ordered by timestamp. The pending row is
            // therefore merged by time rather than appended.
            Assert.Equal(history.Results.OrderByDescending(r => r.Timestamp), history.Results);

            // Changing SelectedSort reloads the list in the other direction.
            history.SelectedSort = history.SortOptions.Single(s => s.Direction == SortDirection.Ascending);
            Assert.True(await Until(() => history.Results.Count > 0 && !history.IsBusy));

            var oldest = PortalHistory(1, oldestFirst: true);
            // The uploaded rows now follow the portal's oldest-first page.
            Assert.Equal(oldest.FirstPage, history.Results.Where(r => r.IsUploaded).Select(r => r.RemoteId));
            Assert.Equal(history.Results.OrderBy(r => r.Timestamp), history.Results);
            // The result not yet uploaded is still listed after the order changed.
            Assert.Contains(history.Results, r => r.Notes == note && !r.IsUploaded);
        }

        [Fact]
        public async Task AClinicUsersHistoryListsEachResultOnceThroughReloadsAndQuickOrderChanges()
        {
            var app = await SignedIn("clinic", "clinic-pass-1");
            await app.StoredResult("pending " + Guid.NewGuid());

            // Patient selection opens the clinic user's pending results; one kept meanwhile is
            // added when the screen appears again.
            await Navigation.Navigate<ResultHistoryViewModel, ResultHistoryParam>(new ResultHistoryParam { FromPatientSelection = true });
            var pending = await Shown<ResultHistoryViewModel>(app);
            Assert.True(await Until(() => pending.Results.Count == 1 && !pending.IsBusy));
            // A second pending result is kept while the screen is open. ViewAppeared then reloads
            // it.
            await app.StoredResult("pending " + Guid.NewGuid());
            pending.ViewAppeared();
            await Until(() => pending.Results.Count != 1 && !pending.IsBusy);
            // Two distinct ids in two rows: the reload added the new result without repeating the
            // first.
            Assert.Equal(2, pending.Results.Select(r => r.Id).Distinct().Count());
            Assert.Equal(2, pending.Results.Count);

            // A patient's history, its order changed twice before the first load is back.
            await app.Resolve<IPatientService>().SyncLocalPatients();
            var bob = (await app.Resolve<IPatientService>().GetLocalPatients()).Single(p => p.UserName == "bob");
            await Navigation.Navigate<ResultHistoryViewModel, ResultHistoryParam>(new ResultHistoryParam { SelectedPatient = bob });
            var history = await Shown<ResultHistoryViewModel>(app);
            Assert.True(await Until(() => history.Results.Count > 0 && !history.IsBusy));
            // Two sort changes in a row, ending in descending order, issued while loads may still
            // be running.
            history.SelectedSort = history.SortOptions.Single(s => s.Direction == SortDirection.Ascending);
            history.SelectedSort = history.SortOptions.Single(s => s.Direction == SortDirection.Descending);
            // The pause lets any late load arrive before busy is checked.
            await Task.Delay(1000);
            Assert.True(await Until(() => !history.IsBusy));
            var listed = history.Results.Select(r => r.RemoteId).ToList();
            // No remote id appears twice, so overlapping loads did not stack their results.
            Assert.Equal(listed.Distinct(), listed);
            // The first five rows must be the portal's newest-first page for bob.
            Assert.Equal(PortalHistory(bob.RemoteId, oldestFirst: false).FirstPage, listed.Take(5));
        }

        // 4. Result detail

        [Fact]
        public async Task DoneUploadsTheCommentedResultAndShowsItRecorded()
        {
            var app = await SignedIn("alice", "alice-pass-1");
            var stored = await app.StoredResult();
            // IsFinishedResult false opens the detail of a result that is not yet recorded.
            await Navigation.Navigate<ResultDetailViewModel, ResultDetailParam>(new ResultDetailParam { ResultModel = stored, IsFinishedResult = false });
            var detail = await Shown<ResultDetailViewModel>(app);

            var comment = "after breakfast " + Guid.NewGuid();
            detail.Result.Notes = comment;
            // Cast to IAsyncCommand so the test awaits the whole upload instead of only starting
            // it.
            await ((IAsyncCommand)detail.DoneCommand).ExecuteAsync();

            var recorded = await Shown<ResultRecordedViewModel>(app);
            // The recorded screen receives the very instance passed to the detail screen.
            Assert.Same(stored, recorded.ResultModel);
            // Once uploaded, the result is no longer kept locally.
            Assert.Empty(await app.Resolve<IRepository<ApplicationResultModel>>().GetAsync());
            lock (_portal.State.Gate)
            {
                var uploaded = _portal.State.Data.Results.Single(r => (string)r["notes"] == comment);
                // Both patient and user id on the portal row are alice's id, 1.
                Assert.Equal((1, 1), (Int(uploaded["patient_id"]), Int(uploaded["user_id"])));
            }
        }

        [Fact]
        public async Task OfflineDoneKeepsTheCommentedResultAndLeavesOnlyWhenTheUserAgrees()
        {
            var app = await SignedIn("alice", "alice-pass-1");
            var stored = await app.StoredResult();
            await Navigation.Navigate<ResultDetailViewModel, ResultDetailParam>(new ResultDetailParam { ResultModel = stored, IsFinishedResult = false });
            var detail = await Shown<ResultDetailViewModel>(app);
            var warnings = 0;
            // The handler declines the first warning, since 1 > 1 is false, and accepts every
            // later one.
            detail.ThirdPartyInteraction.Requested += (_, e) => e.Value(++warnings > 1);

            var comment = "offline " + Guid.NewGuid();
            detail.Result.Notes = comment;
            // Cleared in finally, so later tests are online again.
            Environment.SetEnvironmentVariable("ESSENTIALS_OFFLINE", "1");
            try
            {
                // The first warning is declined, so the screen stays; the second is accepted.
                await ((IAsyncCommand)detail.DoneCommand).ExecuteAsync();
                Assert.Equal(1, warnings);
                // After a declined warning, the recorded screen must not have been shown.
                Assert.Empty(app.Presenter.Shown.OfType<ResultRecordedViewModel>());
                await ((IAsyncCommand)detail.DoneCommand).ExecuteAsync();
            }
            finally
            {
                Environment.SetEnvironmentVariable("ESSENTIALS_OFFLINE", null);
            }

            await Shown<ResultRecordedViewModel>(app);
            // The button lock is released once the screen has moved on.
            Assert.False(detail.ButtonLock);
            var kept = await app.Resolve<IRepository<ApplicationResultModel>>().GetAsync(stored.Id);
            // The offline result stays in the local repository with its comment.
            Assert.Equal(comment, kept.Notes);
            lock (_portal.State.Gate)
                Assert.DoesNotContain(_portal.State.Data.Results, r => (string)r["notes"] == comment);
        }

        // 5. Personal notes

        [Fact]
        public async Task NotesAreAddedNewestFirstAndDeletedOnConfirmation()
        {
            var app = await SignedIn("alice", "alice-pass-1");
            await Navigation.Navigate<PersonalNotesViewModel>();
            var notes = await Shown<PersonalNotesViewModel>(app);
            // Every delete confirmation is answered yes.
            notes.DeleteNoteInteraction.Requested += (_, e) => e.Value.ConfirmCallback(true);
            // ViewAppearing loads the notes, and the wait lets that load finish.
            notes.ViewAppearing();
            Assert.True(await Until(() => !notes.IsLoading));
            Assert.False(notes.HasNotes);

            foreach (var text in new[] { "Felt fine", "Stomach ache" })
            {
                notes.ActiveNote.Value = text;
                await ((IAsyncCommand)notes.SaveNoteCommand).ExecuteAsync();
            }

            Assert.True(notes.HasNotes);
            // The later note is listed first.
            Assert.Equal(new[] { "Stomach ache", "Felt fine" }, notes.Notes.Select(n => n.Note));
            // Saving empties the entry field for the next note.
            Assert.Equal(string.Empty, notes.ActiveNote.Value);

            await notes.DeleteNoteCommand.ExecuteAsync(notes.Notes.Single(n => n.Note == "Felt fine"));

            Assert.True(await Until(() => notes.Notes.Count == 1 && !notes.IsLoading));
            Assert.Equal("Stomach ache", notes.Notes.Single().Note);
            var rows = await app.Resolve<IRepository<PersonalNote>>().GetAsync();
            // The database keeps only the remaining note, owned by user 1.
            Assert.Equal(new[] { ("Stomach ache", 1) }, rows.Select(n => (n.Note, n.UserId)));
        }

        // 6. Profile information

        [Fact]
        public async Task AnEditedProfileIsSavedToThePortalAndTheSession()
        {
            var alice = PortalUser("alice");
            UserRecord before;
            // The original values are copied into a new record, because alice is the portal's live
            // record and changes with the test.
            lock (_portal.State.Gate)
                before = new UserRecord { FirstName = alice.FirstName, Telephone = alice.Telephone, EmailNotifications = alice.EmailNotifications, PushNotifications = alice.PushNotifications };
            try
            {
                var app = await SignedIn("alice", "alice-pass-1");
                await Navigation.Navigate<ProfileInformationViewModel>();
                var profile = await Shown<ProfileInformationViewModel>(app);

                // Edit mode must be turned on before the fields are changed.
                profile.ToggleEditCommand.Execute();
                profile.FirstName.Value = "Alicia";
                profile.PhoneNumber.Value = "+44 1632 960999";
                await ((IAsyncCommand)profile.UpdateProfileCommand).ExecuteAsync();

                // Editing ends once the update is saved.
                Assert.False(profile.IsEditable);
                var session = app.Resolve<ISessionService>().UserData;
                Assert.Equal(("Alicia", "+44 1632 960999"), (session.FirstName, session.Telephone));
                lock (_portal.State.Gate)
                {
                    // First name and phone changed, while last name and e-mail kept their values.
                    Assert.Equal(("Alicia", "Archer", "alice@example.com", "+44 1632 960999"), (alice.FirstName, alice.LastName, alice.Email, alice.Telephone));
                    // Fields the screen does not show are left as they were.
                    Assert.Equal((before.EmailNotifications, before.PushNotifications), (alice.EmailNotifications, alice.PushNotifications));
                }
            }
            finally
            {
                lock (_portal.State.Gate)
                {
                    // Restored under the lock, so later tests see the original profile.
                    alice.FirstName = before.FirstName;
                    alice.Telephone = before.Telephone;
                    alice.EmailNotifications = before.EmailNotifications;
                    alice.PushNotifications = before.PushNotifications;
                }
            }
        }

        // 7. Notification settings

        [Theory]
        [InlineData("alice", "alice-pass-1", true)]
        [InlineData("clinic", "clinic-pass-1", false)]
        public async Task TheToggledNotificationSettingIsSavedAndTheOtherKept(string username, string password, bool pushToggle)
        {
            // A patient's page shows the push toggle, a clinic user's the e-mail toggle.
            var user = PortalUser(username);
            bool push, email;
            lock (_portal.State.Gate)
                (push, email) = (user.PushNotifications, user.EmailNotifications);
            try
            {
                var app = await SignedIn(username, password);
                // The phone's calendar, which the Android setup registers and the harness lacks.
                await Navigation.Navigate<NotificationsViewModel>();
                var settings = await Shown<NotificationsViewModel>(app);

                if (pushToggle)
                {
                    // The property is set, then the command is run with that same value, as the
                    // page's toggle does.
                    settings.PushNotificationsEnabled = !push;
                    await settings.UpdatePushNotifications.ExecuteAsync(settings.PushNotificationsEnabled);
                }
                else
                {
                    settings.EmailNotificationsEnabled = !email;
                    await settings.UpdateEmailNotifications.ExecuteAsync(settings.EmailNotificationsEnabled);
                }

                // Only the toggled setting flips. If push was true and e-mail false, the patient
                // case expects (false, false) and the clinic case (true, true).
                var expected = pushToggle ? (!push, email) : (push, !email);
                // The screen is no longer busy once the command is done.
                Assert.False(settings.IsBusy);
                var session = app.Resolve<ISessionService>().UserData;
                Assert.Equal(expected, (session.PushNotifications, session.EmailNotifications));
                lock (_portal.State.Gate)
                    Assert.Equal(expected, (user.PushNotifications, user.EmailNotifications));
            }
            finally
            {
                lock (_portal.State.Gate)
                    (user.PushNotifications, user.EmailNotifications) = (push, email);
            }
        }

        // 8. Logout

        [Fact]
        public async Task LogoutEndsTheSessionOnlyOnceConfirmed()
        {
            var app = await SignedIn("alice", "alice-pass-1");
            await Navigation.Navigate<ProfileViewModel>();
            var profile = await Shown<ProfileViewModel>(app);
            // The handler reads answer when asked, so the same handler declines the first logout
            // and confirms the second.
            var answer = false;
            profile.LogOutInteraction.Requested += (_, e) => e.Value.ConfirmCallback(answer);
            // Clearing Shown means only view models shown from here on are counted.
            app.Presenter.Shown.Clear();

            profile.LogoutCommand.Execute(null);
            // Gives a declined logout time to act, if it were going to.
            await Task.Delay(200);
            Assert.Empty(app.Presenter.Shown.OfType<LoginViewModel>());
            // The session still names alice after the declined logout.
            Assert.Equal("alice", app.Resolve<ISessionService>().Username);

            answer = true;
            profile.LogoutCommand.Execute(null);

            await Shown<LoginViewModel>(app);
            // A confirmed logout clears the user type from the session.
            Assert.Null(app.Resolve<ISessionService>().UserType);
            // The next start finds no session.
            var next = Mvx.IoCProvider.IoCConstruct<SessionService>();
            await next.Init();
            Assert.False(next.LoggedIn);
        }
    }
}
