/*
 * Covers calprotectin result interpretation, the staged test flow and its restore after a restart,
 * and downloaded translations, each on a signed-in harness. SignedIn also syncs the local batches,
 * so batch B1001 is known when a barcode is interpreted. Interpret passes the Calprotectin
 * interpreter agent a reader with one strip, thresholds of 80 and 200 and an invalid threshold of
 * 10, then returns the result model that the agent filled in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalvoVio.Core;
using DalvoVio.Imaging.Interfaces;
using DalvoVio.Imaging.Models;
using MvvmCross;
using Ralvolix.Core.Data;
using Ralvolix.Core.Interfaces;
using Ralvolix.Core.Models;
using Ralvolix.Core.Services;
using Ralvolix.Core.ViewModels.Instructions;
using Ralvolix.Core.ViewModels.Timer;
using Xunit;

namespace Ralvolix.Core.Tests
{
    [Collection("Portal")]
    public class TestJobTests
    {
        private static async Task<CoreHarness> SignedIn(string language = "en")
        {
            var app = CoreHarness.Start(language: language);
            await app.SignIn("alice", "alice-pass-1");
            await app.Resolve<ISqliteConnectionFactory>().Init();
            await app.Resolve<IPatientService>().SyncCurrentUserInfo();
            await app.Resolve<IBatchService>().SyncLocalBatches();
            return app;
        }

        private static async Task<T> Shown<T>(CoreHarness app)
        {
            // Polls at most 100 times at 20 ms intervals, about 2 seconds in all, then returns the
            // latest view model of type T whether or not one appeared.
            for (var i = 0; i < 100 && !app.Presenter.Shown.OfType<T>().Any(); i++)
                await Task.Delay(20);
            return app.Presenter.Last<T>();
        }

        private static ApplicationResultModel Interpret(string barcode, double tcRatio, double cScore, DeviceParameters device)
        {
            // Single throws unless exactly one registered agent is named Calprotectin.
            var agent = Mvx.IoCProvider.ResolveAll<IInterpreterAgent>().Single(a => a.InterpreterAgentName == "Calprotectin");
            var result = new ApplicationResultModel
            {
                DeviceParameters = device,
                PatientParameters = new PatientParameters { ModerateThreshold = 80, HighThreshold = 200 }
            };
            // The barcode text carries the batch: CALE_B1001 yields batch number B1001, as the
            // first test asserts.
            var reader = new ReaderModel
            {
                ReaderResult = result,
                BarcodeText = barcode,
                InterpreterConfiguration = new InterpreterConfiguration { Strips = new List<StripInterpretationInfo> { new StripInterpretationInfo { InvalidThreshold = 10 } } }
            };
            agent.InterpretResult(reader, new AnalysisModel
            {
                TestStrips = new List<TestStrip> { new TestStrip { CLine = new CLine { CScore = cScore }, Lines = new List<TLine> { new TLine { TCRatio = tcRatio } } } }
            });
            return result;
        }

        [Fact]
        public async Task CalprotectinIsTheInverse4PLOfTheDeviceCorrectedRatio()
        {
            await SignedIn();
            var identity = new DeviceParameters { A = 0, B = 1, C = 0 };

            // y = -0.1 * 0.5^2 + 1.2 * 0.5 + 0.02 = 0.595; x = 150 * ((0.05 - 2.5) / (0.595 - 2.5) - 1)^(1 / 1.5).
            var normal = Interpret("CALE_B1001", 0.5, 40, new DeviceParameters { A = -0.1, B = 1.2, C = 0.02 });
            // 65.13 is below the moderate threshold of 80, so the status is Normal.
            Assert.Equal((65.13, CalprotectinStatus.Normal, 100), (normal.CalprotectinValue, normal.CalprotectinStatus, normal.ErrorCode));
            Assert.Equal("B1001", normal.Batch.BatchNumber);

            // With identity device parameters, y stays 1.8, so (-2.45 / -0.7 - 1) = 2.5, 2.5^(2/3)
            // ≈ 1.842, and 150 × 1.842 ≈ 276.3. That is above the high threshold of 200.
            var high = Interpret("CALE_B1001", 1.8, 40, identity);
            Assert.Equal((276.3, CalprotectinStatus.High, 100), (high.CalprotectinValue, high.CalprotectinStatus, high.ErrorCode));

            // Above the batch's top asymptote the value is out of range.
            var above = Interpret("CALE_B1001", 3.0, 40, identity);
            // At 3.0, 0.05 - 2.5 is divided by 0.5, which gives a negative base. No value comes
            // out, but the status is still High, with error code 103.
            Assert.Equal((null, CalprotectinStatus.High, 103), (above.CalprotectinValue, above.CalprotectinStatus, above.ErrorCode));
        }

        [Fact]
        public async Task AnUnknownBatchAWeakControlLineAndNoDeviceParametersAreInvalid()
        {
            await SignedIn();
            var identity = new DeviceParameters { A = 0, B = 1, C = 0 };

            // An unsynced batch number leaves Batch null and gives Invalid with error code 101.
            var unknown = Interpret("CALE_B9999", 0.5, 40, identity);
            Assert.Equal((CalprotectinStatus.Invalid, 101), (unknown.CalprotectinStatus, unknown.ErrorCode));
            Assert.Null(unknown.Batch);

            // A C-line score of 5 is below the strip's invalid threshold of 10. This also gives
            // Invalid with code 101, and no value.
            var weak = Interpret("CALE_B1001", 0.5, 5, identity);
            Assert.Equal((CalprotectinStatus.Invalid, 101, null), (weak.CalprotectinStatus, weak.ErrorCode, weak.CalprotectinValue));

            // Without device parameters the result is Invalid with error code 104.
            var noDevice = Interpret("CALE_B1001", 0.5, 40, null);
            Assert.Equal((CalprotectinStatus.Invalid, 104), (noDevice.CalprotectinStatus, noDevice.ErrorCode));
        }

        [Fact]
        public async Task TheTestFlowRunsTheConfiguredStagesInOrder()
        {
            var app = await SignedIn();

            // An empty result model is enough to start the flow; its first stage is the
            // instructions with three steps.
            await app.Resolve<IStartTestService>().StartTest(new ApplicationResultModel());

            var instructions = await Shown<InstructionViewModel>(app);
            Assert.Equal("PrepareTitle", instructions.Config.TitleKey);
            Assert.Equal(new[] { "CollectStep", "MixStep", "ApplyStep" }, instructions.Config.Pages.Select(p => p.StepKey));

            // Skipping the instructions moves on to the incubation timer, which runs for 10
            // minutes.
            instructions.SkipCommand.Execute();

            var timer = await Shown<TimerViewModel>(app);
            Assert.Equal("IncubationTitle", timer.Parameter.TitleKey);
            Assert.Equal(TimeSpan.FromMinutes(10), timer.Parameter.TotalLength);
        }

        [Fact]
        public async Task ASavedFlowIsRestoredAtItsStage()
        {
            var app = await SignedIn();
            await app.Resolve<IStartTestService>().StartTest(new ApplicationResultModel());
            (await Shown<InstructionViewModel>(app)).SkipCommand.Execute();
            await Shown<TimerViewModel>(app);
            // Clearing the record means the checks below only see what the second start shows.
            app.Presenter.Shown.Clear();

            // A new start of the flow, as after the app was closed at the timer.
            await Mvx.IoCProvider.IoCConstruct<StartTestService>().StartTest(new ApplicationResultModel());

            await Shown<TimerViewModel>(app);
            Assert.Empty(app.Presenter.Shown.OfType<InstructionViewModel>());
            var saved = app.Resolve<IRestoreFlowService>().GetSavedFlowState();
            // The saved state records stage step 1 and the CALE test.
            Assert.Equal((1, "CALE"), (saved.StageStep, saved.ResultModel.TestName));
        }

        [Fact]
        public async Task DownloadedTranslationsTakePrecedenceOverTheEmbeddedOnes()
        {
            // The harness uses German, so the downloaded German texts replace the embedded ones.
            var app = await SignedIn("de");

            await app.Resolve<ILocalisationService>().DownloadTranslations();

            var texts = app.Resolve<MvvmCross.Localization.IMvxTextProvider>();
            // The downloaded German text wins for NoConnection.
            Assert.Equal("Keine Internetverbindung", texts.GetText("Ralvolix.Core", "LoginViewModel", "NoConnection"));
            // A text the download lacks comes from the embedded English set.
            Assert.Equal("No account was found for this username", texts.GetText("Ralvolix.Core", "LoginViewModel", "NoMatchingRegion"));
        }
    }
}
