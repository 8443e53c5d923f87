/*
 * Backs the regulatory information screen, which shows app, portal and reader versions, the build
 * year and month, the portal region and a platform-specific UDI text. Portal and reader versions
 * are fetched together on the first appearance only, guarded by _hasAppeared. A failed portal
 * request clears that guard, so the next appearance fetches both values again.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Ralvolix.Core.ApiServices.Interfaces;
using Ralvolix.Core.ApiServices.Responses;
using Ralvolix.Core.Extensions;
using Ralvolix.Core.Interfaces;
using Ralvolix.Core.ViewModels.Base;
using Microsoft.Extensions.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials.Interfaces;
using Device = Xamarin.Forms.Device;

namespace Ralvolix.Core.ViewModels.RegulatoryInfo
{
    public class RegulatoryInfoViewModel : BaseNavigationViewModel
    {
        private readonly IAppInfo _appInfo;
        private readonly IReaderService _readerService;        
        private readonly IUserClient _userClient;
        private readonly ISessionService _sessionService;

        private bool _hasAppeared;
        private string _portalVersion;
        private string _readerVersion;

        public RegulatoryInfoViewModel(ILoggerFactory logFactory,
            IMvxNavigationService navigationService,
            IAppInfo appInfo,
            IUserClient userClient,
            ISessionService sessionService,
            IReaderService readerService
            
            ) : base(logFactory, navigationService)
        {
            _appInfo = appInfo;
            _readerService = readerService;
            _userClient = userClient;
            _sessionService = sessionService;
            
            BackCommand =  new AsyncCommand(() =>
                                { return NavigationService.Close(this); });
        }

        public override async void ViewAppearing()
        {
            // Skips the fetch on later appearances once both values have been requested
            // successfully.
            if (_hasAppeared) return;

            _hasAppeared = true;

            // Runs the portal request and the reader request concurrently and awaits both.
            await Task.WhenAll(GetPortalVersionInfo(),GetReaderVersion());
        }

        public ICommand BackCommand { get; }

        private async Task GetPortalVersionInfo()
        {
            var response = await _userClient.GetPortalVersion();
            if (!response.IsError)
            {
                PortalVersion = response.PortalVersion;
            }
            else
            {
                // Clearing the flag makes the next ViewAppearing repeat both requests, including
                // the reader version that may already have loaded.
                _hasAppeared = false;
            }
        }

        private async Task GetReaderVersion()
        {
            ReaderVersion = await _readerService.GetReaderVersion();
        }

        public string PortalVersion
        {
            get => _portalVersion;
            set => this.SetProperty(ref _portalVersion, value);
        }

        public string AppVersion => _appInfo.VersionString;

        public string ReaderVersion
        {
            get => _readerVersion;
            set => this.SetProperty(ref _readerVersion, value);
        }

        /// <summary>
        /// Formats the assembly's build date as a four-digit year and a two-digit month only.
        /// </summary>
        public string BuildDate => GetType().Assembly.GetBuildDate().ToString("yyyy-MM");

        public string PortalRegion => _sessionService.Region.Name;
        
        public string UDIString
        {
            get
            {
                // iOS and Android each take their own resource prefix followed by the app version;
                // any other platform gets a fixed fallback text.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    return TextSource.GetText("UDIIOS") + AppVersion;
                }
                else if (Device.RuntimePlatform == Device.Android)
                {
                    return TextSource.GetText("UDIAndroid") + AppVersion;
                }
                return "No UDI found";
            }
        }
    }
}
