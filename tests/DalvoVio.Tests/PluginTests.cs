/*
 * Brings the program up again for each test, in the way a device start would: a logger that writes
 * nothing, the tests' own assembly as the core assembly, and a FixedAnalyser whose answer each
 * test sets, followed by the Essentials, ResultHandler and Interpreter plugins in that order. The
 * tests then resolve services through the static Mvx.IoCProvider and check three things:
 * preferences, the loaded CALE test configuration, and how the result handler classifies fixed
 * analyses. That provider and the environment variable are shared by the whole process, so
 * parallel runs are turned off for the assembly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DalvoVio.Core;
using DalvoVio.Imaging.Interfaces;
using DalvoVio.Imaging.Models;
using DalvoVio.ResultHandler;
using JalmeTix.Imaging.PointModel;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using MvvmCross;
using MvvmCross.IoC;
using MvvmCross.Plugin;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DalvoVio.Tests
{
    /// <summary>
    /// The plugins loaded as Droid's Setup loads them, then used through the IoC.
    /// </summary>
    public class PluginTests
    {
        /// <summary>
        /// One folder per test run, named with a new Guid when the class is first used, and shared
        /// by every test instance. Because of this, a value written before a restart is still in
        /// the same place afterwards.
        /// </summary>
        private static readonly string AppData = Path.Combine(Path.GetTempPath(), "dalvovio-tests-" + Guid.NewGuid());

        /// <summary>
        /// Each test instance gets its own analyser, and StartProgram registers it as the IAnalyser
        /// singleton. Setting Next therefore decides the analysis that the result handler receives.
        /// </summary>
        private readonly FixedAnalyser _analyser = new FixedAnalyser();

        public PluginTests()
        {
            // This is set ahead of StartProgram, so the value is already in place before any
            // plugin is loaded.
            Environment.SetEnvironmentVariable("ESSENTIALS_APPDATA", AppData);
            StartProgram();
        }

        private void StartProgram()
        {
            var ioc = MvxIoCProvider.Initialize();
            // An open generic registration: any ILogger<T> asked for resolves to NullLogger<T>, so
            // services that take a logger still get one.
            ioc.RegisterType(typeof(ILogger<>), typeof(NullLogger<>));
            // The tests' own assembly stands in as the core assembly. The loader reads its test
            // list and test files from it, and the loader test expects exactly one test there,
            // CALE.
            ioc.RegisterSingleton<ISoltenorCoreAssembly>(new SoltenorCoreAssembly { Assembly = GetType().Assembly });
            ioc.RegisterSingleton<IAnalyser>(_analyser);

            var plugins = new MvxPluginManager();
            plugins.EnsurePluginLoaded<DalvoVio.Essentials.Plugin>();
            plugins.EnsurePluginLoaded<DalvoVio.ResultHandler.Plugin>();
            plugins.EnsurePluginLoaded<DalvoVio.Interpreter.Plugin>();
        }

        [Fact]
        public void EssentialsPluginRegistersImplementationsAndPreferencesSurviveANewInstance()
        {
            var preferences = Mvx.IoCProvider.Resolve<IPreferences>();
            // Resolving twice gives the same object, so IPreferences must be registered as a
            // singleton.
            Assert.Same(preferences, Mvx.IoCProvider.Resolve<IPreferences>());
            Assert.Equal(DevicePlatform.Android, Mvx.IoCProvider.Resolve<IDeviceInfo>().Platform);

            preferences.Set("last_test", "CALE");
            // Restarting gives a new IPreferences object (checked below), yet the value set before
            // the restart is still read back. The store therefore lives outside the object.
            StartProgram();

            var again = Mvx.IoCProvider.Resolve<IPreferences>();
            Assert.NotSame(preferences, again);
            Assert.Equal("CALE", again.Get("last_test", string.Empty));
        }

        [Fact]
        public async Task LoaderReadsTheTestListAndATestsFilesFromTheCoreAssembly()
        {
            var loader = Mvx.IoCProvider.Resolve<IPMFInfoLoaderService>();

            // Single fails the test unless the list holds exactly one test.
            var test = (await loader.LoadTestsAsync()).Single();
            var reader = await loader.LoadTestConfigurationAsync(test);

            Assert.Equal("CALE", test.TestName);
            Assert.Equal((800, 600), (reader.SizePMF.Width, reader.SizePMF.Height));
            Assert.Equal(EModePMF.SearchForStrip_Fast, reader.ModePMF);
            Assert.Equal(4, reader.PointModel.PointCollection.Count);
            Assert.Equal("strip1", reader.PointModel.StripInfoCollection[0].Name);
            // For an all-zero input of four values, the classifier is expected to give
            // probabilities 0 and 1.
            Assert.Equal(new[] { 0f, 1f }, reader.Classifier.PredictProbability(new float[4]));
            // Without shared thresholds the Android ones are taken on an Android device.
            Assert.Equal(new[] { 0.5, 1.5 }, reader.InterpreterConfiguration.Strips[0].Lines[0].Thresholds);
        }

        [Fact]
        public async Task StandardAgentClassifiesTheLinesAndAStripWithoutControlLineIsInvalid()
        {
            var handler = Mvx.IoCProvider.Resolve<IResultHandler>();
            var test = (await Mvx.IoCProvider.Resolve<IPMFInfoLoaderService>().LoadTestsAsync()).Single();

            // With the thresholds 0.5 and 1.5 that the loader test reads, a T/C ratio of 1.0 lies
            // between them and is expected to give Low. A ratio of 1.5, at the upper threshold, is
            // expected to give High. A C score of 0 makes the strip Invalid whatever the ratio.
            _analyser.Next = Analysis(cScore: 40, tcRatio: 1.0);
            var result = await handler.GetNewResult(new Result(), test);
            var interpretation = Assert.Single(result.Interpretations);
            Assert.Equal(("Calprotectin", "Low", "#FFFF00"), (interpretation.Name, interpretation.Classification, interpretation.Colour));
            Assert.NotNull(result.TimeStampInfo);

            _analyser.Next = Analysis(cScore: 0, tcRatio: 1.0);
            result = await handler.GetNewResult(new Result(), test);
            interpretation = Assert.Single(result.Interpretations);
            Assert.Equal(("Invalid", "#888888"), (interpretation.Classification, interpretation.Colour));

            _analyser.Next = Analysis(cScore: 40, tcRatio: 1.5);
            result = await handler.GetNewResult(new Result(), test);
            Assert.Equal("High", Assert.Single(result.Interpretations).Classification);
        }

        /// <summary>
        /// Builds an analysis marked OK with one strip, holding one C line with the given score and
        /// one T line with the given ratio.
        /// </summary>
        private static AnalysisModel Analysis(double cScore, double tcRatio) => new AnalysisModel
        {
            IsAnalysisOk = true,
            TestStrips = new List<TestStrip>
            {
                new TestStrip { CLine = new CLine { CScore = cScore }, Lines = new List<TLine> { new TLine { TCRatio = tcRatio } } }
            }
        };

        /// <summary>
        /// An empty subclass that gives GetNewResult a fresh result object to fill on each call.
        /// </summary>
        private class Result : ReaderResult
        {
        }

        private class FixedAnalyser : IAnalyser
        {
            public AnalysisModel Next { get; set; }

            /// <summary>
            /// Returns Next whatever reader model is passed in. Finished and Abort do nothing.
            /// </summary>
            public Task<AnalysisModel> GetNewAnalysis(ReaderModel readerModel) => Task.FromResult(Next);

            public void Finished()
            {
            }

            public void Abort()
            {
            }
        }
    }
}
