/*
 * Builds per-test reader configuration from JSON files embedded as resources in the core assembly.
 * LoadTestsAsync reads the list of available tests. LoadTestConfigurationAsync takes one of those
 * TestType entries and returns a new ReaderModel with its start mode, frame size, point model,
 * classifier and interpreter configuration filled in. Each resource name is the core assembly's
 * name, then ".Resources.", then a file name taken from the TestType. The interpreter
 * configuration is read with snake_case mapping, and its line thresholds are resolved for the
 * current device platform.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using MvvmCross;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using DalvoVio.Core;
using DalvoVio.Imaging.Models;
using JalmeTix.Imaging.Classifier;
using JalmeTix.Imaging.ImageBasics;
using JalmeTix.Imaging.PointModel;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;
using Microsoft.Extensions.Logging;
using MvvmCross.Plugin;

namespace DalvoVio.ResultHandler
{
    public interface IPMFInfoLoaderService
    {
        Task<List<TestType>> LoadTestsAsync();

        Task<ReaderModel> LoadTestConfigurationAsync(TestType testType);
    }

    [Preserve(AllMembers = true)]
    public class PMFInfoLoader : IPMFInfoLoaderService
    {
        /// <summary>
        /// Assembly root name used as the prefix of every resource path.
        /// </summary>
        private readonly string _assemblyName;
        private readonly ILogger<PMFInfoLoader> _log;
        private readonly IDeviceInfo _deviceInfo;

        /// <summary>
        /// Resources are read from the core assembly passed in, not from the assembly holding this
        /// class.
        /// </summary>
        private readonly Assembly _runningAssembly;

        /// <summary>
        /// Built anew on each access; maps snake_case JSON keys to members, e.g. thresholds_android
        /// to ThresholdsAndroid.
        /// </summary>
        private static JsonSerializerSettings SnakeCaseSettings => new JsonSerializerSettings
        {
            ContractResolver = new DefaultContractResolver
            {
                NamingStrategy = new SnakeCaseNamingStrategy()
            }
        };

        public PMFInfoLoader(ILogger<PMFInfoLoader> logger, ISoltenorCoreAssembly soltenorCoreAssembly, IDeviceInfo deviceInfo)
        {
            _log = logger;
            _deviceInfo = deviceInfo;

            _runningAssembly = soltenorCoreAssembly.Assembly;
            _assemblyName = _runningAssembly.GetName().Name;
        }

        public async Task<List<TestType>> LoadTestsAsync()
        {
            // With an assembly named Core this reads Core.Resources.multitest_info.json, using
            // default member-name mapping rather than snake_case.
            var json = await _runningAssembly.GetManifestResourceAsync(_assemblyName + ".Resources.multitest_info.json");

            var result = JsonConvert.DeserializeObject<MultiTestJsonDataModel>(json);
            return result.Tests;
        }

        public async Task<ReaderModel> LoadTestConfigurationAsync(TestType testType)
        {
            var readerModel = new ReaderModel
            {
                TestType = testType
            };

            // Each new model starts in fast strip search mode.
            readerModel.ModePMF = EModePMF.SearchForStrip_Fast;

            float intWidth;
            float intHeight;

            // ReaderResolution holds the width at index 0 and the height at index 1; without it
            // 640 by 480 is used, and the cast to int drops any fraction.
            if (testType.ReaderResolution != null)
            {
                intWidth = testType.ReaderResolution[0];
                intHeight = testType.ReaderResolution[1];
            }
            else
            {
                intWidth = 640;
                intHeight = 480;
            }

            readerModel.SizePMF = new Size((int)intWidth, (int)intHeight);

            /* Point model information */
            // This is the model that the app uses to scan the test
            readerModel.PointModel = await LoadPMFModelFileAsync(testType);
            _log.LogTrace("Load Test Data - Point Model JSON Parsed");


            // The three resources are loaded one after another, each awaited before the next
            // starts.
            readerModel.Classifier = await LoadClassifierFileAsync(testType);
            _log.LogTrace("Load Test Data - Classifier JSON Parsed");

            readerModel.InterpreterConfiguration =
                await LoadInterpreterConfigurationFileAsync(testType);
            _log.LogTrace("Load Test Data - Interpretation Configuration JSON Parsed");

            return readerModel;
        }

        private async Task<Model> LoadPMFModelFileAsync(TestType testType)
        {
            var json = await _runningAssembly
                .GetManifestResourceAsync(_assemblyName + ".Resources." + testType.TestPMFModelFile);

            return PMFLoader.LoadPointModelFile(json);
        }

        private async Task<ForestClassifier> LoadClassifierFileAsync(TestType testType)
        {
            var json = await _runningAssembly
                .GetManifestResourceAsync(_assemblyName + ".Resources." + testType.TestPMFClassifierFile);
            _log.LogTrace("Load Test Data - Classifier JSON Loaded");

            return PMFLoader.LoadClassifierFile(json);
        }

        private async Task<InterpreterConfiguration> LoadInterpreterConfigurationFileAsync(TestType testType)
        {
            var json = await _runningAssembly
                .GetManifestResourceAsync(_assemblyName + ".Resources." + testType.TestInterpretationConfigurationFile);

            _log.LogTrace("Load Test Data - Interpretation Configuration JSON Loaded");
            var result = JsonConvert.DeserializeObject<InterpreterConfiguration>(json, SnakeCaseSettings);

            // A line without its own Thresholds gets ThresholdsAndroid on Android and
            // ThresholdsIos on every other platform; a line that already has Thresholds keeps
            // them.
            foreach (var strip in result.Strips)
            foreach (var line in strip.Lines)
            {
                if (line.Thresholds is null)
                {
                    line.Thresholds = _deviceInfo.Platform == DevicePlatform.Android
                        ? line.ThresholdsAndroid
                        : line.ThresholdsIos;
                }
            }

            return result;
        }
    }
}
