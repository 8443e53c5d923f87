/*
 * Starts a reader session. It fills an ApplicationResultModel with reader, app and device details,
 * asks for camera permission and, if granted, navigates to image capture with the matching test
 * from LoadTestsAsync. The result model and proceedAction are passed on to that screen inside
 * ImageCaptureParameter. GetReaderVersion supplies the reader version from the multitest_info.json
 * resource.
 */
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Ralvolix.Core.Interfaces;
using Ralvolix.Core.Models;
using Ralvolix.Core.ViewModels.Buffer;
using Ralvolix.Core.ViewModels.ImageCapture;
using Microsoft.Extensions.Logging;
using MvvmCross.Navigation;
using Newtonsoft.Json;
using DalvoVio.Core;
using DalvoVio.ResultHandler;
using DalvoVio.Imaging.Models;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;

namespace Ralvolix.Core.Services
{
    public class ReaderService : IReaderService
    {
        private readonly IPMFInfoLoaderService _pmfInfoLoaderService;
        private readonly IMvxNavigationService _navigationService;
        private readonly IDeviceInfo _deviceInfo;
        private readonly IAppInfo _appInfo;
        private readonly IPermissions _permissions;

        public ReaderService(
            IPMFInfoLoaderService pmfInfoLoaderService,
            IMvxNavigationService navigationService,
            IDeviceInfo deviceInfo,
            IAppInfo appInfo,
            IPermissions permissions)
        {
            _pmfInfoLoaderService = pmfInfoLoaderService;
            _navigationService = navigationService;
            _deviceInfo = deviceInfo;
            _appInfo = appInfo;
            _permissions = permissions;
        }

        public async Task StartReader(ApplicationResultModel resultModel, System.Action<ApplicationResultModel> proceedAction)
        {
            // A patient is required before any details are written or permission is requested.
            if (resultModel.PatientParameters == null)
            {
                throw new System.InvalidOperationException("Patient must be set for Calprotectin Tests");
            }

            resultModel.ReaderVersion = await GetReaderVersion();
            // For example, version "2.3" and build "41" give "2.3.41".
            resultModel.AppVersion = _appInfo.VersionString + "." + _appInfo.BuildString;
            resultModel.OSVersion = _deviceInfo.VersionString;
            resultModel.Platform = _deviceInfo.Platform.ToString();
            resultModel.DeviceModel = _deviceInfo.Model;
            resultModel.DeviceMake = _deviceInfo.Manufacturer;

            // Any status other than Granted ends the method silently, with no navigation, so
            // proceedAction is never handed on.
            var cameraRequest = await _permissions.RequestAsync<Permissions.Camera>();

            if (cameraRequest == PermissionStatus.Granted)
            {
                var tests = await _pmfInfoLoaderService.LoadTestsAsync();
                // Single throws if no test, or more than one test, has the result's TestName.
                var selectedTest = tests.Single(x => x.TestName == resultModel.TestName);

                await _navigationService.Navigate<ImageCaptureViewModel, ImageCaptureParameter>(new ImageCaptureParameter
                {
                    ResultModel = resultModel,
                    TestType = selectedTest,
                    ProceedAction = proceedAction,
                });
            }
        }

        public async Task<string> GetReaderVersion()
        {
            // Uses the executing assembly rather than the DalvoVio core assembly that
            // LocalPMFInfoLoader reads from, so the manifest resource name is built from this
            // assembly's name.
            var runningAssembly = Assembly.GetExecutingAssembly();
            var assemblyName = runningAssembly.GetName().Name;

            var json = await runningAssembly.GetManifestResourceAsync(assemblyName + ".Resources.multitest_info.json");
            // The resource is deserialized into ReaderVersionModel, and only its Version is
            // returned.
            var versionModel = JsonConvert.DeserializeObject<ReaderVersionModel>(json);
            return versionModel.Version;
        }
    }
}
