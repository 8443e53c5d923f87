using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DalvoVio.Imaging.Interfaces;
using DalvoVio.Imaging.Models;
using DalvoVio.PMFImageCapture;
using DalvoVio.PMFImageCapture.Platforms.Android;
using DalvoVio.ResultHandler;
using JalmeTix.Imaging.Android;
using JalmeTix.Imaging.ImageBasics;
using JalmeTix.Imaging.PointModel;
using Ralvolix.Core.Data;
using Ralvolix.Core.Interfaces;
using Ralvolix.Core.Models;
using SkiaSharp;
using Xunit;

namespace Ralvolix.Core.Tests
{
    [Collection("Portal")]
    public class PipelineTests
    {
        private static EResultPMF Fit(SKBitmap frame)
        {
            var model = CassetteFrames.PointModel();
            using var clfStream = typeof(App).Assembly.GetManifestResourceStream("Ralvolix.Core.Resources.cale_clf.json");
            var classifier = PMFLoader.LoadClassifierFile(new StreamReader(clfStream).ReadToEnd());
            var size = new Size(CassetteFrames.Width, CassetteFrames.Height);
            // The tuning values the detector passes.
            var fitter = new PointModelFitter(global::Android.App.Application.Context, size, 20, 200, Math.PI / 4 * 0.5,
                new[] { 0.5f, 0.8f }, model, classifier, EModePMF.CalextestreadMode);
            var homography = fitter.GetInitialTransform(size, model);
            var image = new EvrimexImage(CassetteFrames.Nv21(frame), new ROI(0, 0, size.Width, size.Height), size.Width, size.Height);
            return fitter.Run(image, ref homography);
        }

        [Fact]
        public void AFrameOfTheCassetteIsFittedAndAnEmptyOneIsNot()
        {
            Assert.Equal(EResultPMF.Conformance, Fit(CassetteFrames.Draw(100, 40)));
            Assert.Equal(EResultPMF.ENoFit, Fit(CassetteFrames.Draw(100, 40, cassette: false)));
        }

        /// <summary>
        /// A whole reading as the camera screen starts it: the result handler's reading, then the
        /// preview renderer shown, whose camera films the folder.
        /// </summary>
        private static async Task<ApplicationResultModel> Read(CoreHarness app, string folder)
        {
            Environment.SetEnvironmentVariable("DEVICE_CAMERA_FOLDER", folder);
            var test = (await app.Resolve<IPMFInfoLoaderService>().LoadTestsAsync()).Single(t => t.TestName == "CALE");
            var result = new ApplicationResultModel
            {
                TestName = "CALE",
                DeviceParameters = app.Resolve<IDeviceParameterService>().GetDeviceParameters(1),
                PatientParameters = new PatientParameters { ModerateThreshold = 80, HighThreshold = 200 }
            };
            var reading = app.Resolve<IResultHandler>().GetNewResult(result, test);

            var renderer = new ScanPreviewViewRenderer(global::Android.App.Application.Context);
            renderer.SetElement(new ScanPreviewView());
            renderer.AttachToWindow(1080, 1440);
            try
            {
                Assert.Same(result, await reading.WaitAsync(TimeSpan.FromSeconds(60)));
            }
            finally
            {
                // The page closes on its own thread, not inside the camera's frame callback that
                // finished the reading.
                await Task.Run(renderer.DetachFromWindow);
            }
            // The user puts the next cassette down; the detection still running ends meanwhile.
            await Task.Delay(1000);
            return result;
        }

        /// <summary>The app signed in as alice, with her batches and the phone's device parameters.</summary>
        private static async Task<CoreHarness> ReadyToRead()
        {
            var app = CoreHarness.Start();
            await app.SignIn("alice", "alice-pass-1");
            await app.Resolve<ISqliteConnectionFactory>().Init();
            await app.Resolve<IPatientService>().SyncCurrentUserInfo();
            await app.Resolve<IBatchService>().SyncLocalBatches();
            await app.Resolve<IDeviceParameterService>().SyncDeviceParameters();
            return app;
        }

        [Fact]
        public async Task FramesFromTheCameraFolderGiveAConcentrationThatFollowsTheTLine()
        {
            var app = await ReadyToRead();

            var faint = await Read(app, CassetteFrames.Folder(CassetteFrames.Draw(100, 30)));
            var strong = await Read(app, CassetteFrames.Folder(CassetteFrames.Draw(100, 90)));
            var noControl = await Read(app, CassetteFrames.Folder(CassetteFrames.Draw(0, 60)));

            Assert.Equal((100, "B1001"), (faint.ErrorCode, faint.Batch.BatchNumber));
            Assert.True(faint.CalprotectinValue < strong.CalprotectinValue, $"{faint.CalprotectinValue} < {strong.CalprotectinValue}");
            Assert.Equal(CalprotectinStatus.Invalid, noControl.CalprotectinStatus);
        }

        [Fact]
        public async Task AReadingAbortedWhileNoCassetteIsFoundEndsWithNoAnalysis()
        {
            var app = await ReadyToRead();
            var handler = app.Resolve<IResultHandler>();
            var aborting = Task.Delay(3000).ContinueWith(_ => handler.Abort());

            var result = await Read(app, CassetteFrames.Folder(CassetteFrames.Draw(100, 60, cassette: false)));
            await aborting;
            Assert.Null(result.AnalysisModel);
        }

        [Fact]
        public async Task AReadingIsMadeWhileAFrameRequestOfTheReadingBeforeStillWaitsForTheCamera()
        {
            var app = await ReadyToRead();
            // The reading before asked for one more frame as it finished; capture keeps that
            // request waiting for a camera and answers the next one with no frame.
            _ = app.Resolve<IImageCapture<EvrimexImage>>().GetCapturedImage(new ReaderModel { PermitReadResult = true });

            var result = await Read(app, CassetteFrames.Folder(CassetteFrames.Draw(100, 60)));
            Assert.Equal((100, "B1001"), (result.ErrorCode, result.Batch.BatchNumber));
        }
    }

    /// <summary>The analyser between two readings, over an agent whose analyses the test hands out.</summary>
    public class AnalyserTests
    {
        private class HandedAgent : IAnalysisAgent
        {
            public Func<ReaderModel, Task<AnalysisModel>> Answer { get; set; }
            public EResultPMF ResultPMF { get; set; }
            public FaultyStrip[] FaultyStrips { get; set; }
            public Task<AnalysisModel> GetAnalysis(ReaderModel readerModel) => Answer(readerModel);
            public void Finished()
            {
            }
            public void Abort()
            {
            }
            public void SetAnalysisAgentCancellationToken(ReaderModel readerModel)
            {
            }
        }

        [Fact]
        public async Task AnAnalysisThatArrivesForTheReadingBeforeIsNotHandedToTheNextReading()
        {
            var (before, next) = (new ReaderModel(), new ReaderModel());
            var (first, late, own) = (new AnalysisModel { IsAnalysisOk = true }, new TaskCompletionSource<AnalysisModel>(), new TaskCompletionSource<AnalysisModel>());
            var calls = 0;
            var agent = new HandedAgent { Answer = model => model == next ? own.Task : calls++ == 0 ? Task.FromResult(first) : late.Task };
            var analyser = new DalvoVio.PMFAnalyser.PMFAnalyser(Microsoft.Extensions.Logging.Abstractions.NullLogger<DalvoVio.PMFAnalyser.PMFAnalyser>.Instance, agent);

            // The reading before ends on its analysis; the analyser has already asked for one more.
            Assert.Same(first, await analyser.GetNewAnalysis(before));
            analyser.Finished();

            var reading = analyser.GetNewAnalysis(next);
            late.SetResult(new AnalysisModel { IsAnalysisOk = true });
            await Task.Delay(200);
            var analysis = new AnalysisModel { IsAnalysisOk = true };
            own.SetResult(analysis);
            Assert.Same(analysis, await reading.WaitAsync(TimeSpan.FromSeconds(5)));
        }
    }

    /// <summary>Image capture between two readings, over cameras whose frames the test hands out.</summary>
    public class ImageCaptureTests
    {
        private class HandedRenderer : INativeScanPreviewRenderer<string>
        {
            private readonly System.Collections.Generic.Queue<string> _frames;
            public HandedRenderer(params string[] frames) => _frames = new System.Collections.Generic.Queue<string>(frames);
            public ScanPreviewView ScanPreviewView => null;
            public void TurnOffFlash()
            {
            }
            public void CaptureImage(Action<string> callback)
            {
                if (_frames.Count > 0)
                    callback(_frames.Dequeue());
            }
        }

        private static async Task<ImageCapture<string>> AfterAReading()
        {
            var capture = new ImageCapture<string>(Microsoft.Extensions.Logging.Abstractions.NullLogger<ImageCapture<string>>.Instance);

            var first = capture.GetCapturedImage(new ReaderModel { PermitReadResult = true });
            // The camera keeps seeing the cassette, so a frame is still waiting when the reading ends.
            capture.CameraReady(new HandedRenderer("frame of the reading before", "frame of the reading before"));
            Assert.Equal("frame of the reading before", (await first).ImageData);
            capture.Finished();
            return capture;
        }

        [Fact]
        public async Task TheFrameOfAFinishedReadingIsNotHandedToTheNextReading()
        {
            // The next reading's camera gives no frame within the wait.
            var capture = await AfterAReading();
            var next = capture.GetCapturedImage(new ReaderModel { PermitReadResult = true });
            capture.CameraReady(new HandedRenderer());
            Assert.Null((await next).ImageData);

            // On the phone the next camera is often ready before the reading's first request.
            capture = await AfterAReading();
            capture.CameraReady(new HandedRenderer());
            Assert.Null((await capture.GetCapturedImage(new ReaderModel { PermitReadResult = true })).ImageData);
        }
    }

    /// <summary>The Android head's drawables that the scan overlay loads by name.</summary>
    public partial class Resource
    {
        public static class Drawable
        {
            public const int danger = 0x7f080001;
            public const int done = 0x7f080002;
        }
    }
}
