/*
 * Drives the onboarding carousel. It works out whether the current device is on the supported
 * list, builds a display name for it, and loads the carousel pages from a JSON resource embedded
 * in the assembly. The device check runs first because page loading uses it to decide which of two
 * pages to drop. CurrentPage changes also refresh IsFinalPage, so the view can switch its controls
 * on the last page. The commands either navigate to login or open the support page in the system
 * browser.
 */
using Ralvolix.Core.Extensions;
using Ralvolix.Core.Interfaces;
using Ralvolix.Core.Models;
using Ralvolix.Core.Services;
using Ralvolix.Core.ViewModels.Base;
using Ralvolix.Core.ViewModels.Login;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Newtonsoft.Json;
using Microsoft.Extensions.Logging;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials.Interfaces;
using Xamarin.Essentials;

namespace Ralvolix.Core.ViewModels.Onboarding
{
    public class OnboardingViewModel : BaseNavigationViewModel
    {
        private readonly IDeviceInfo _deviceInfo;
        private readonly IDeviceSupportedService _deviceSupportedService;
        private readonly IBrowser _browser;

        private bool _deviceSupported = false;

        public bool DeviceSupported
        {
            get => _deviceSupported;
            set => SetProperty(ref _deviceSupported, value);
        }

        private string _deviceModel = string.Empty;

        public string DeviceModel
        {
            get => _deviceModel;
            set => SetProperty(ref _deviceModel, value);
        }

        private ObservableCollection<CarouselPageData> _instructionPages;

        public ObservableCollection<CarouselPageData> InstructionPages
        {
            get => _instructionPages;
            set => SetProperty(ref _instructionPages, value);
        }

        private CarouselPageData _currentPage;

        public CarouselPageData CurrentPage
        {
            get => _currentPage;
            // The callback re-raises IsFinalPage, since that computed property has no backing
            // field to notify on its own.
            set => SetProperty(ref _currentPage, value, () => RaisePropertyChanged(() => IsFinalPage));
        }

        /// <summary>
        /// True only when both the list and the current page exist and the page's PageNumber equals
        /// the page count, which treats PageNumber as 1-based; with four pages left, the page
        /// numbered 4 is final.
        /// </summary>
        public bool IsFinalPage => InstructionPages == null || CurrentPage == null ? false : InstructionPages.Count == CurrentPage.PageNumber;

        public ICommand OpenBrowserCommand { get; private set; }

        public ICommand ToLoginCommand { get; private set; }


        public OnboardingViewModel(
            IMvxNavigationService navigationService,
            ILoggerFactory logFactory,
            IDeviceInfo deviceInfo,
            IDeviceSupportedService deviceSupportedService,

            IBrowser browser) : base(logFactory, navigationService)
        {
            _deviceInfo = deviceInfo;
            _deviceSupportedService = deviceSupportedService;
            _browser = browser;

            var deviceSupported = _deviceSupportedService.DeviceSupported;
            // Set before LoadPages is called, because LoadPages reads DeviceSupported to choose
            // which page to remove.
            DeviceSupported = deviceSupported.DeviceOnDownloadedList;

            // Supported devices show the display string from the supported list; others fall back
            // to the model reported by the device. Both append the manufacturer.
            if (deviceSupported.DeviceOnDownloadedList == true)
            {
                DeviceModel = $"{deviceSupported.DeviceStringForDisplay} - {_deviceInfo.Manufacturer}";
            }
            else
            {
                DeviceModel = $"{_deviceInfo.Model} - {_deviceInfo.Manufacturer}";
            }

            LoadPages("Ralvolix.Core.Configurations.onboardingConfig.json");

            ToLoginCommand = new AsyncCommand(async () =>
            {
                await NavigationService.Navigate<LoginViewModel>();
            });

            OpenBrowserCommand = new AsyncCommand(async () =>
            {
                await OpenBrowser("https://www.support-portal.example/support/#smartphone");
            });
        }

        /// <summary>
        /// Reads the named manifest resource and replaces InstructionPages with its pages. A
        /// missing resource or a null deserialization result leaves InstructionPages null, which
        /// keeps IsFinalPage false.
        /// </summary>
        private void LoadPages(string configfile)
        {
            var assembly = Assembly.GetExecutingAssembly();
            var stream = assembly.GetManifestResourceStream(configfile);

            if (stream == null)
            {
                return;
            }

            using (var reader = new StreamReader(stream))
            {
                var json = reader.ReadToEnd();
                var carouselPages = JsonConvert.DeserializeObject<CarouselPages>(json);


                // Depending on if a device is on the list, we show a prerequisites step in the onboarding
                if (carouselPages != null)
                {
                    // Removes by index, so the JSON must list at least four pages in a fixed
                    // order: supported devices drop the fourth, others drop the third. With fewer
                    // pages RemoveAt throws ArgumentOutOfRangeException.
                    if (DeviceSupported)
                    {
                        carouselPages.Pages.RemoveAt(3);
                    }
                    else
                    {
                        carouselPages.Pages.RemoveAt(2);
                    }

                    InstructionPages = new ObservableCollection<CarouselPageData>(carouselPages.Pages);
                }
            }

        }

        /// <summary>
        /// Opens in the platform's preferred browser mode and returns the task so the command can
        /// await it.
        /// </summary>
        private Task OpenBrowser(string url)
        {
            return _browser.OpenAsync(url, BrowserLaunchMode.SystemPreferred);
        }
    }
}
