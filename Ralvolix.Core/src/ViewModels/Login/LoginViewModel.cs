/*
 * Signs a user in. Login validates the fields, checks for internet and asks the global login
 * client which portal regions the username belongs to. It then either authorises directly with the
 * single region or exposes the list for the user to pick. Authorize stores the chosen region in
 * the session, sends the credentials with the device model, and on success starts the session and
 * navigates to the startup screen. Status tracks the whole flow, blocks re-entry while processing
 * or awaiting a region choice, and together with ErrorMessage reports every failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Ralvolix.Core.ApiServices.Interfaces;
using Ralvolix.Core.ApiServices.Requests;
using Ralvolix.Core.ApiServices.Responses;
using Ralvolix.Core.Interfaces;
using Ralvolix.Core.Validation;
using Ralvolix.Core.ViewModels.Base;
using Ralvolix.Core.ViewModels.ForgotPassword;
using Ralvolix.Core.ViewModels.Startup;
using Microsoft.Extensions.Logging;
using MvvmCross.Navigation;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;
using Xamarin.Forms;
using IBrowser = Xamarin.Essentials.Interfaces.IBrowser;

namespace Ralvolix.Core.ViewModels.Login
{
    public class LoginViewModel : BaseNavigationViewModel
    {
        #region beginning

        private readonly IAuthenticationClient _authenticationClient;
        private readonly ISessionService _sessionService;
        private readonly IDeviceSupportedService _deviceSupportedService;
        private readonly IBrowser _browser;
        private readonly IDeviceInfo _deviceInfo;
        private readonly IUserClient _userClient;
        private readonly IGlobalLoginClient _globalLoginClient;

        #endregion

        #region Commands

        public IAsyncCommand LoginCommand { get; private set; }
        public IAsyncCommand ViewSupportedListCommand { get; private set; }
        public IAsyncCommand ForgotPasswordCommand { get; private set; }
        public ICommand TogglePasswordCommand { get; private set; }
        public ICommand ValidateUsernameCommand { get; private set; }

        public IAsyncCommand<PortalRegion> RegionSelectedCommand { get; private set; }
        public ICommand CancelRegionSelectCommand { get; private set; }

        #endregion

        public LoginViewModel(
            IMvxNavigationService navigationService,
            ILoggerFactory logFactory,
            IAuthenticationClient authenticationClient,
            ISessionService sessionService,
            IDeviceSupportedService deviceSupportedService,
            IBrowser browser,
            IDeviceInfo deviceInfo,
            IUserClient userClient,
            IGlobalLoginClient globalLoginClient)
            : base(logFactory, navigationService)
        {
            _authenticationClient = authenticationClient;
            _sessionService = sessionService;
            _deviceSupportedService = deviceSupportedService;
            _browser = browser;
            _deviceInfo = deviceInfo;
            _userClient = userClient;
            _globalLoginClient = globalLoginClient;

            LoginCommand = new AsyncCommand(Login);
            // Validates only the username, and does nothing if it is null.
            ValidateUsernameCommand = new Command(() => Username?.Validate());
            // Opens a fixed support page in the system's preferred browser.
            ViewSupportedListCommand = new AsyncCommand(async () => await OpenBrowser("https://www.testreader.example/support/#smartphone"));
            ForgotPasswordCommand = new AsyncCommand(async () => await NavigationService.Navigate<ForgotPasswordViewModel>());
            TogglePasswordCommand = new Command(TogglePasswordAction);

            // Bound to the region picker. Cancelling returns Status to None, which lets Login run
            // again.
            RegionSelectedCommand = new AsyncCommand<PortalRegion>(RegionSelected);
            CancelRegionSelectCommand = new Command(() => Status = LoginStatus.None);

            // The fields and their rules must exist before any command can validate them.
            InitEntriesAndAddingValidation();
        }

        #region methods

        /// <summary>
        /// Resets Status each time the screen is initialised, so an earlier Failed or RegionSelect
        /// state does not carry over.
        /// </summary>
        public override Task Initialize()
        {
            Status = LoginStatus.None;
            return base.Initialize();
        }

        private async Task RegionSelected(PortalRegion region)
        {
            // Waits 500 ms after the pick, then authorises. A null region is handled in Authorize.
            await Task.Delay(500);
            await Authorize(region);
        }

        #endregion

        #region fields

        LoginStatus _status;
        ValidatableObject<string> _username;
        ValidatableObject<string> _password;
        bool _isPasswordShown;
        string _errorMessage;
        /// <summary>
        /// Regions offered to the user when the lookup returns more than one.
        /// </summary>
        List<PortalRegion> _regions;

        #endregion

        #region properties

        public LoginStatus Status
        {
            get => _status;
            set => SetProperty(ref _status, value);
        }

        public ValidatableObject<string> Username
        {
            get => _username;
            set => SetProperty(ref _username, value);
        }

        public ValidatableObject<string> Password
        {
            get => _password;
            set => SetProperty(ref _password, value);
        }

        public bool IsPasswordShown
        {
            get => _isPasswordShown;
            set => SetProperty(ref _isPasswordShown, value);
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            set => SetProperty(ref _errorMessage, value);
        }
        
        #endregion

        private async Task OpenBrowser(string url)
        {
            await _browser.OpenAsync(url, BrowserLaunchMode.SystemPreferred);
        }

        public List<PortalRegion> Regions
        {
            get => _regions;
            set => SetProperty(ref _regions, value);
        }

        private async Task Login()
        {
            // A tap while a login is in flight or while the region picker is open does nothing.
            if (Status == LoginStatus.Processing || Status == LoginStatus.RegionSelect)
                return;

            Status = LoginStatus.Processing;
            // Runs each field's rules before the network check.
            ValidateEntries();

            // Uses the static Connectivity API. Anything other than full internet access fails
            // early with a no-connection message.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                ErrorMessage = TextSource.GetText("NoConnection");
                Status = LoginStatus.Failed;
                return;
            }

            // Regions are looked up by username alone, before the password is used.
            var regionResponse = await _globalLoginClient.GetRegions(Username.Value);

            // A lookup error and an empty list both show the same no-matching-region message. Only
            // the log level differs.
            if (regionResponse.IsError)
            {
                Log.LogCritical("Failed to get available regions");
                ErrorMessage = TextSource.GetText("NoMatchingRegion");
                Status = LoginStatus.Failed;
                return;
            }

            if (regionResponse.Regions.Count == 0)
            {
                Log.LogInformation("No regions found for user");
                ErrorMessage = TextSource.GetText("NoMatchingRegion");
                Status = LoginStatus.Failed;
                return;
            }

            // Two or more regions switch Status to RegionSelect and wait for
            // RegionSelectedCommand. Exactly one goes straight to Authorize, where SingleOrDefault
            // returns that element.
            if (regionResponse.Regions.Count != 1)
            {
                Regions = regionResponse.Regions;
                Status = LoginStatus.RegionSelect;
            }
            else
            {
                await Authorize(regionResponse.Regions.SingleOrDefault());
            }
        }

        /// <summary>
        /// Shared by the single-region path and the picker. It sets Processing again because the
        /// picker path arrives from RegionSelect.
        /// </summary>
        private async Task Authorize(PortalRegion region)
        {
            // Logs and returns without changing Status.
            if (region == null)
            {
                Log.LogError("Failed to select region");
                return;
            }

            Status = LoginStatus.Processing;

            // The region is written to the session before the login request is sent.
            await _sessionService.UpdateRegion(region);

            var token = await _authenticationClient.Login(
                new LoginRequest()
                {
                    Username = Username.Value,
                    Password = Password.Value,
                    DeviceModel = _deviceInfo.Model,
                });

            // One specific error code maps to DeviceNotSupported. Every other error sets Failed
            // and shows the message returned with the token.
            if (token.IsError)
            {
                if (token.ErrorCode == "auth-02")
                {
                    Status = LoginStatus.DeviceNotSupported;
                }
                else
                {
                    Status = LoginStatus.Failed;
                    ErrorMessage = token.ErrorMessage;
                }

                return;
            }

            // The session is started before Status becomes Success and before navigating, so the
            // startup screen runs with it in place.
            await _sessionService.StartSession(Username.Value, token.AccessToken, token.RefreshToken, null, false);

            Status = LoginStatus.Success;

            await NavigationService.Navigate<StartupViewModel>();
        }

        #region methods

        private void InitEntriesAndAddingValidation()
        {
            // Each field gets one rule: a username rule, and for the password a length rule with
            // bounds 8 and int.MaxValue.
            Username = new ValidatableObject<string>();
            Password = new ValidatableObject<string>();

            Username.Validations.Add(new UsernameValidationRule());
            Password.Validations.Add(new InclusiveTextLengthRule(8, int.MaxValue));
        }

        private void ValidateEntries()
        {
            Username.Validate();
            Password.Validate();
        }

        private void TogglePasswordAction()
        {
            IsPasswordShown = !IsPasswordShown;
        }

        #endregion
    }
}
