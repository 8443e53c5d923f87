/*
 * Loads test definitions and per-test model data from JSON resources embedded in the assembly
 * supplied by ISoltenorCoreAssembly. LoadTestsAsync reads multitest_info.json and overlays each
 * test's initial H scale factor from the locally cached reader configuration.
 * LoadTestConfigurationAsync takes one of those TestType objects, sets its preview size and
 * distance bounds, and fills a ReaderModel with the point model, classifier and interpreter
 * configuration named by the test's file fields. Each resource name is the assembly name plus
 * ".Resources." plus a file name, so each file must be embedded under a manifest name of that
 * form. TestType instances are changed in place, not copied.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Ralvolix.Core.Models;
using Microsoft.Extensions.Logging;
using MvvmCross;
using DalvoVio.Core;
using DalvoVio.Imaging.Models;
using DalvoVio.ResultHandler;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using JalmeTix.Imaging.ImageBasics;
using JalmeTix.Imaging.PointModel;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;

namespace Ralvolix.Core.Services
{
    /// <summary>
    /// Reads the test list, point models, classifiers and interpreter settings from resources
    /// embedded in the DalvoVio core assembly.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class LocalPMFInfoLoader : IPMFInfoLoaderService
    {
        /// <summary>
        /// Prefix for every manifest resource name, taken once from the resource assembly in the
        /// constructor.
        /// </summary>
        private readonly string _assemblyName;
        private readonly ILogger<LocalPMFInfoLoader> _log;
        private readonly IDeviceInfo _deviceInfo;
        private readonly IReaderConfigurationService _readerConfigurationService;
        private readonly Assembly _runningAssembly;

        public LocalPMFInfoLoader(
            ILogger<LocalPMFInfoLoader> logger,
            DalvoVio.Core.ISoltenorCoreAssembly soltenorCoreAssembly,
            IDeviceInfo deviceInfo,
            IReaderConfigurationService readerConfigurationService)
        {
            _log = logger;
            _deviceInfo = deviceInfo;
            _readerConfigurationService = readerConfigurationService;
            // The resources are read from this assembly, not from the one containing this class.
            _runningAssembly = soltenorCoreAssembly.Assembly;
            _assemblyName = _runningAssembly.GetName().Name;
        }

        /// <summary>
        /// A new settings object is built on each access. The snake_case strategy maps JSON keys
        /// such as thresholds_android to ThresholdsAndroid. It is used only for the interpreter
        /// configuration; the multitest file is read with default settings.
        /// </summary>
        private static JsonSerializerSettings SnakeCaseSettings =>
            new JsonSerializerSettings
            {
                ContractResolver = new DefaultContractResolver
                {
                    NamingStrategy = new SnakeCaseNamingStrategy(),
                },
            };

        public async Task<List<TestType>> LoadTestsAsync()
        {
            var json = await _runningAssembly.GetManifestResourceAsync(_assemblyName + ".Resources.multitest_info.json");

            var multiTest = JsonConvert.DeserializeObject<LocalMultiTestJsonDataModel>(json ?? string.Empty);
            foreach (var test in multiTest.Tests)
            {
                // Each test is looked up by its ReaderId. When no configuration file has been
                // synced, or no entry matches, null comes back and the test keeps whatever scale
                // factor the embedded JSON gave it.
                var readerConfig = await _readerConfigurationService.GetReaderConfiguration(test.ReaderId);
                if (readerConfig != null)
                {
                    test.PMFInitialHScaleFactor = readerConfig.InitialHFactor;
                }
            }

            // The list is new, but it holds the same TestType objects that were just updated.
            return new List<TestType>(multiTest.Tests);
        }

        public async Task<ReaderModel> LoadTestConfigurationAsync(TestType testType)
        {
            var readerModel = new ReaderModel();
            readerModel.TestType = testType;
            // Every model built here uses the same mode, whatever the test.
            readerModel.ModePMF = EModePMF.CalextestreadMode;

            float previewWidth;
            float previewHeight;
            // The embedded list is read again here only so the default branch can check that the
            // test name exists in it.
            var json = await _runningAssembly.GetManifestResourceAsync(_assemblyName + ".Resources.multitest_info.json");
            var multiTest = JsonConvert.DeserializeObject<LocalMultiTestJsonDataModel>(json ?? string.Empty);

            switch (testType.TestName)
            {
                // For CALE, the preview size depends on the platform. The distance window applies
                // only when the scale factor is unset or exactly 1.5; any other factor opens the
                // range to 0..int.MaxValue. For example, on iOS with a factor of 1.5, the preview
                // is 960x540 and the bounds are 610–735.
                case "CALE":
                    if (_deviceInfo.Platform == DevicePlatform.iOS)
                    {
                        previewWidth = 960;
                        previewHeight = 540;
                        if (testType.PMFInitialHScaleFactor == null || testType.PMFInitialHScaleFactor == 1.5f)
                        {
                            testType.DistanceOptions.LowerBound = 610;
                            testType.DistanceOptions.UpperBound = 735;
                        }
                        else
                        {
                            testType.DistanceOptions.LowerBound = 0;
                            testType.DistanceOptions.UpperBound = int.MaxValue;
                        }
                    }
                    else
                    {
                        // Every platform other than iOS, Android included, uses 640x480 with
                        // bounds 415–505 for the default factor.
                        previewWidth = 640;
                        previewHeight = 480;
                        if (testType.PMFInitialHScaleFactor == null || testType.PMFInitialHScaleFactor == 1.5f)
                        {
                            testType.DistanceOptions.LowerBound = 415;
                            testType.DistanceOptions.UpperBound = 505;
                        }
                        else
                        {
                            testType.DistanceOptions.LowerBound = 0;
                            testType.DistanceOptions.UpperBound = int.MaxValue;
                        }
                    }

                    break;
                default:

                    // Tests other than CALE must appear in the embedded list; otherwise a plain
                    // Exception stops the load before any file is read.
                    if (!multiTest.Tests.Exists(x => x.TestName == testType.TestName))
                    {
                        throw new Exception("No test found - something went wrong");
                    }

                    testType.DistanceOptions.LowerBound = 0;
                    testType.DistanceOptions.UpperBound = int.MaxValue;
                    // ReaderResolution is read as [width, height]. Without it, the preview falls
                    // back to 640x480.
                    if (testType.ReaderResolution != null)
                    {
                        previewWidth = testType.ReaderResolution[0];
                        previewHeight = testType.ReaderResolution[1];
                    }
                    else
                    {
                        previewWidth = 640;
                        previewHeight = 480;
                    }

                    break;
            }

            // The float sizes are truncated to int.
            readerModel.SizePMF = new Size((int)previewWidth, (int)previewHeight);

            // The three files are loaded one after another, and each is parsed before the next is
            // read.
            readerModel.PointModel = await LoadPMFModelFileAsync(testType);
            _log.LogTrace("Load Test Data - Point Model JSON Parsed");

            readerModel.Classifier = await LoadClassifierFileAsync(testType);
            _log.LogTrace("Load Test Data - Classifier JSON Parsed");

            readerModel.InterpreterConfiguration = await LoadInterpreterConfigurationFileAsync(testType);
            _log.LogTrace("Load Test Data - Interpretation Configuration JSON Parsed");

            return readerModel;
        }

        private async Task<Model> LoadPMFModelFileAsync(TestType testType)
        {
            var json = await _runningAssembly.GetManifestResourceAsync(_assemblyName + ".Resources." + testType.TestPMFModelFile);

            // The raw resource text is handed straight to PMFLoader for parsing.
            var itemReturn = PMFLoader.LoadPointModelFile(json);
            return itemReturn;
        }

        private async Task<JalmeTix.Imaging.Classifier.ForestClassifier> LoadClassifierFileAsync(TestType testType)
        {
            var json = await _runningAssembly.GetManifestResourceAsync(_assemblyName + ".Resources." + testType.TestPMFClassifierFile);
            _log.LogTrace("Load Test Data - Classifier JSON Loaded");

            return PMFLoader.LoadClassifierFile(json);
        }

        private async Task<InterpreterConfiguration> LoadInterpreterConfigurationFileAsync(TestType testType)
        {
            var json = await _runningAssembly.GetManifestResourceAsync(_assemblyName + ".Resources." + testType.TestInterpretationConfigurationFile);
            _log.LogTrace("Load Test Data - Interpretation Configuration JSON Loaded");

            // Parsed with snake_case naming, unlike the multitest file.
            var interpreterConfiguration = JsonConvert.DeserializeObject<InterpreterConfiguration>(json, SnakeCaseSettings);

            foreach (var strip in interpreterConfiguration.Strips)
            {
                foreach (var line in strip.Lines)
                {
                    // A shared Thresholds value wins. Only when it is absent is the platform copy
                    // used: ThresholdsAndroid on Android, ThresholdsIos on every other platform.
                    if (line.Thresholds == null)
                    {
                        line.Thresholds = _deviceInfo.Platform == DevicePlatform.Android ? line.ThresholdsAndroid : line.ThresholdsIos;
                    }
                }
            }

            return interpreterConfiguration;
        }
    }
}
