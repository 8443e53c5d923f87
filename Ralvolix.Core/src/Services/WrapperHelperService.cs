/*
 * Handles a launch from a partner app whose details are held in WrapperData. It checks and stores
 * the portal region, exchanges the partner's API token for an access token, and starts a
 * third-party session. On success the app goes to the startup screen. On any failure it may show a
 * device-not-supported alert and then hands control back to the partner app. ReturnToWrapper is
 * also the exit path: it ends the session and wipes the wrapper data.
 */
using System.Linq;
using System.Threading.Tasks;
using Ralvolix.Core.ApiServices;
using Ralvolix.Core.ApiServices.Interfaces;
using Ralvolix.Core.ApiServices.Requests;
using Ralvolix.Core.ApiServices.Responses;
using Ralvolix.Core.Data;
using Ralvolix.Core.Enums;
using Ralvolix.Core.Interfaces;
using Ralvolix.Core.ViewModels.Startup;
using MvvmCross.Navigation;
using Newtonsoft.Json;
using Xamarin.Essentials.Interfaces;
using Xamarin.Forms;

namespace Ralvolix.Core.Services
{
    public class WrapperHelperService : IWrapperHelperService
    {
        private readonly ISessionService _sessionService;
        private readonly IWrapperPlatformService _wrapperPlatformService;
        private readonly IMvxNavigationService _navigationService;
        private readonly IPatientService _patientService;
        private readonly IAuthenticationClient _authenticationClient;
        private readonly IGlobalLoginClient _globalLoginClient;
        private readonly IDeviceInfo _deviceInfo;

        public WrapperHelperService(
            IMvxNavigationService navigationService,
            ISessionService sessionService,
            IWrapperPlatformService wrapperPlatformService,
            IPatientService patientService,
            IAuthenticationClient authenticationClient,
            IGlobalLoginClient globalLoginClient,
            IDeviceInfo deviceInfo)
        {
            _sessionService = sessionService;
            _wrapperPlatformService = wrapperPlatformService;
            _navigationService = navigationService;
            _patientService = patientService;
            _authenticationClient = authenticationClient;
            _globalLoginClient = globalLoginClient;
            _deviceInfo = deviceInfo;
        }

        /// <summary>
        /// The session is ended and the startup screen shown before control passes to the platform
        /// with the upload flag and error; WrapperData is wiped only after that call. Because the
        /// method is async void, callers such as SyncroniseWrapperEntry do not wait for it to
        /// finish.
        /// </summary>
        public async void ReturnToWrapper(bool uploaded, EWrapperError wrapperError)
        {
            _sessionService.EndSession();
            await _navigationService.Navigate<StartupViewModel>();
            _wrapperPlatformService.ReturnToWrapper(uploaded, wrapperError);
            WrapperData.WipeWrapperData();
        }

        public async Task SyncroniseWrapperEntry()
        {
            var authReturn = await WrapperAuthenticate();

            if (authReturn.Success)
            {
                await _navigationService.Navigate<StartupViewModel>();
            }
            else
            {
                // Only an error whose Error text contains not_supported_device gets an alert. Its
                // title and button come from localized text, and its message from the server's
                // error_description. Every failure, with or without an alert, ends in
                // ReturnToWrapper with AuthenticationFailure.
                if (authReturn.ErrorMessage?.Error?.Contains("not_supported_device") == true)
                {
                    var resultErrorViewModeltextSource = new MvvmCross.Localization.MvxLanguageBinder(
                        "Ralvolix.Core",
                        "ResultErrorViewModel"
                    );                     
                    var onboardingtextSource = new MvvmCross.Localization.MvxLanguageBinder(
                        "Ralvolix.Core",
                        "OnboardingViewModel"
                    );

                    string title = resultErrorViewModeltextSource.GetText("Title");
                    string message = authReturn.ErrorMessage.ErrorDescription;
                    string confirm = onboardingtextSource.GetText("Continue");

                    // Awaited so the partner app gets control back only after the alert is
                    // dismissed.
                    await Application.Current.MainPage.DisplayAlert(title, message, confirm);
                }                 
                
                ReturnToWrapper(uploaded: false, wrapperError: EWrapperError.AuthenticationFailure);
            }
        }
        
        
        private async Task<AuthReturn> WrapperAuthenticate()
        {                      
            // The fixed default region is replaced when the partner app supplies a server, which
            // must be one of the regions the global login lists for the user, as any app or web
            // page can start the app with a server of its own.
            var euRegion = new PortalRegion { Name = "🇪🇺 Europe", APIHost = "https://portal.example" };
            if(!string.IsNullOrWhiteSpace(WrapperData.Server))
            {
                var regions = await _globalLoginClient.GetRegions(WrapperData.Username);
                // If the region lookup returns no list, or no host equal to the supplied server,
                // the method fails with no error message, so no alert is shown.
                if (regions.Regions?.Any(r => r.APIHost == WrapperData.Server) != true)
                    return new AuthReturn { Success = false };
                euRegion = new PortalRegion { Name = "Error TPL Vis", APIHost = WrapperData.Server };
            }

            // Stored before login, so a failed login still leaves the region saved until
            // ReturnToWrapper's EndSession removes it.
            await _sessionService.UpdateRegion(euRegion);

            // Exchanges the partner's API token, together with the device model, for an access
            // token.
            var token = await _authenticationClient.ThirdPartyLogin(new ThirdPartyLoginRequest { LoginToken = WrapperData.ApiToken, DeviceModel = _deviceInfo.Model });

            if(token.IsError)
            {
                // The error body is parsed as JSON. A missing or non-JSON body leaves the error
                // message empty, and the caller still returns to the partner app.
                ErrorMessage errorMessage = null;
                try
                {
                    errorMessage = JsonConvert.DeserializeObject<ErrorMessage>(token.ErrorMessage ?? string.Empty);
                }
                catch (JsonException)
                {
                }
                // Inside this branch Success is always false.
                return new AuthReturn
                {
                    Success = !token.IsError,
                    ErrorMessage = errorMessage
                };
            }

            // Starts a third-party session with no refresh token and no user data. StartSession
            // throws if the session service has not run Init.
            await _sessionService.StartSession(WrapperData.Username, token.AccessToken, string.Empty, null, true);

            return new AuthReturn { Success = true };
        }

        public class AuthReturn
        {
            public bool Success { get; set; }
            public ErrorMessage ErrorMessage { get; set; }
        }

        /// <summary>
        /// Shape of the JSON error body: error_description is mapped explicitly, and Error is
        /// matched by Newtonsoft's default name matching.
        /// </summary>
        public class ErrorMessage
        {
            public string Error { get; set; }

            [JsonProperty("error_description")]
            public string ErrorDescription { get; set; }
        }
    }
}
