/*
 * Integration tests that drive the core services against a portal through CoreHarness, then check
 * what the local repositories hold. Each test signs in, initialises the SQLite store and syncs the
 * user's info before it pulls batches, patients and device parameters or pushes a stored result.
 * The SignedIn helper fixes that order, and the count test repeats it by hand. The "Portal"
 * collection makes xUnit run these tests one after another instead of in parallel.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross;
using Ralvolix.Core.Data;
using Ralvolix.Core.Interfaces;
using Ralvolix.Core.Models;
using Xunit;

namespace Ralvolix.Core.Tests
{
    [Collection("Portal")]
    public class SyncTests
    {
        /// <summary>What the start-up screen does once a user is signed in.</summary>
        private static async Task<CoreHarness> SignedIn(string username, string password)
        {
            var app = CoreHarness.Start();
            await app.SignIn(username, password);
            // The store is initialised after sign-in and before any sync call.
            await app.Resolve<ISqliteConnectionFactory>().Init();
            await app.Resolve<IPatientService>().SyncCurrentUserInfo();
            await app.Resolve<IBatchService>().SyncLocalBatches();
            return app;
        }

        [Fact]
        public async Task BatchesAndPatientsAreSyncedIntoTheDatabase()
        {
            var app = await SignedIn("clinic", "clinic-pass-1");
            await app.Resolve<IPatientService>().SyncLocalPatients();

            var batches = await app.Resolve<IRepository<Batch>>().GetAsync();
            // Batch numbers are sorted before comparing, so the test does not depend on the order
            // the repository returns.
            Assert.Equal(new[] { "B0901", "B1001", "F2001" }, batches.Select(b => b.BatchNumber).OrderBy(n => n));
            var scanned = await app.Resolve<IBatchService>().GetBatch("CALE_B1001");
            // The tuple compares all four batch values at once, each by exact double equality.
            Assert.Equal((0.05, 1.5, 150.0, 2.5), (scanned.A, scanned.B, scanned.C, scanned.D));
            // The inactive patient is not listed.
            var patients = await app.Resolve<IPatientService>().GetLocalPatients();
            Assert.Equal(new[] { "alice", "bob" }, patients.Select(p => p.UserName).OrderBy(n => n));
            Assert.Equal("CALE", patients.First().TestTypes.Single().ProductId);

            // Another user of the phone syncs theirs; the first user's stay for their next offline use.
            var clinicId = app.Resolve<ISessionService>().UserData.Id;
            // The same harness and database are reused, so only the signed-in user changes.
            await app.SignIn("nurse", "nurse-pass-1");
            await app.Resolve<IPatientService>().SyncCurrentUserInfo();
            await app.Resolve<IPatientService>().SyncLocalPatients();
            var stored = await app.Resolve<IRepository<Patient>>().GetAsync();
            // The filter uses the id captured before the nurse signed in, because UserData now
            // belongs to the nurse.
            Assert.Equal(new[] { "alice", "bob" }, stored.Where(p => p.UserId == clinicId).Select(p => p.UserName).OrderBy(n => n));
        }

        /// <summary>A portal whose paged lists report one record more than their pages hold.</summary>
        private class OneMoreCounted : DelegatingHandler
        {
            /// <summary>
            /// The inner HttpClientHandler still sends each request to the portal, and only
            /// responses are rewritten.
            /// </summary>
            public OneMoreCounted() : base(new HttpClientHandler())
            {
            }

            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                var response = await base.SendAsync(request, cancellationToken);
                // Responses that are not JSON pass through untouched.
                if (response.Content.Headers.ContentType?.MediaType != "application/json")
                    return response;
                // Only a JSON object with a "count" value is changed. For example, a page holding
                // 3 records with count 3 comes back saying 4.
                if (JsonNode.Parse(await response.Content.ReadAsStringAsync(cancellationToken)) is JsonObject page && page["count"] is JsonValue count)
                {
                    page["count"] = count.GetValue<int>() + 1;
                    // The body has already been read, so it is replaced with the rewritten JSON.
                    response.Content = new StringContent(page.ToJsonString(), Encoding.UTF8, "application/json");
                }
                return response;
            }
        }

        [Fact]
        public async Task ListsWhoseCountIsMoreThanThePortalSendsAreSyncedWithWhatItSends()
        {
            var app = CoreHarness.Start();
            Mvx.IoCProvider.RegisterSingleton<HttpMessageHandler>(new OneMoreCounted());
            await app.SignIn("clinic", "clinic-pass-1");
            await app.Resolve<ISqliteConnectionFactory>().Init();
            await app.Resolve<IPatientService>().SyncCurrentUserInfo();

            // WaitAsync turns a sync that keeps waiting for the missing record into a
            // TimeoutException after 20 seconds instead of a hung test.
            await app.Resolve<IBatchService>().SyncLocalBatches().WaitAsync(TimeSpan.FromSeconds(20));
            await app.Resolve<IPatientService>().SyncLocalPatients().WaitAsync(TimeSpan.FromSeconds(20));
            await app.Resolve<IDeviceParameterService>().SyncDeviceParameters().WaitAsync(TimeSpan.FromSeconds(20));

            // The expected counts match the first test: 3 batches and 2 active patients, despite
            // the inflated counts.
            Assert.Equal(3, (await app.Resolve<IRepository<Batch>>().GetAsync()).Count);
            Assert.Equal(2, (await app.Resolve<IPatientService>().GetLocalPatients()).Count);
            Assert.NotNull(app.Resolve<IDeviceParameterService>().GetDeviceParameters(1));
        }

        [Fact]
        public async Task APendingResultIsUploadedThenListedInTheHistory()
        {
            var app = await SignedIn("alice", "alice-pass-1");
            var results = app.Resolve<IRepository<ApplicationResultModel>>();
            // The Guid makes the note unique, so the history entry found later is the one this run
            // stored.
            var note = "pending " + Guid.NewGuid();
            await app.StoredResult(note);

            await app.Resolve<IResultService>().UploadPendingResults();

            // After a successful upload, no pending result remains in the local repository.
            Assert.Empty(await results.GetAsync());
            // With the "-date" sort, the first entry of the first page is the newest result.
            var newest = await app.Resolve<IResultService>().GetResultPager(null, "-date", null).Next();
            var uploaded = newest.First();
            Assert.Equal(note, uploaded.Notes);
            Assert.Equal((65.13, CalprotectinStatus.Normal, "B1001"), (uploaded.CalprotectinValue, uploaded.CalprotectinStatus, uploaded.Batch.BatchNumber));
            Assert.True(uploaded.IsUploaded);
        }
    }
}
