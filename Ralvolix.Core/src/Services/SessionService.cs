/*
 * Keeps the signed-in user's session in memory and mirrors it to secure storage as JSON, together
 * with the chosen portal region and per-user security PINs held in preferences. Init must run
 * first. It loads any stored session and region and sets the flag that the session getters (all
 * but Region) and StartSession, UpdateTokens and UpdateUserData check. Those three methods rewrite
 * the whole serialized model under one key. EndSession removes that key and the region, cancels
 * notifications and clears any saved test flow. A preference records that someone has logged in on
 * this device, and EndSession leaves it in place.
 */
using System;
using System.Threading.Tasks;
using Ralvolix.Core.Interfaces;
using Ralvolix.Core.Models;
using Microsoft.Extensions.Logging;
using Xamarin.Essentials.Interfaces;
using Newtonsoft.Json;
using System.Runtime.CompilerServices;
using Ralvolix.Core.ViewModels.Login;
using Ralvolix.Core.ApiServices.Responses;
using MvvmCross.Navigation;
using System.Collections.Generic;

namespace Ralvolix.Core.Services
{
    public class SessionService : ISessionService
    {
        /// <summary>
        /// Secure storage key for the serialized SessionModel. Init reads it, the start and update
        /// methods write it, and EndSession removes it.
        /// </summary>
        private const string AuthStoreKey = "AUTHENTICATION_STORE_KEY";
        /// <summary>
        /// Secure storage key for the serialized PortalRegion. Only UpdateRegion writes it, and
        /// EndSession also removes it.
        /// </summary>
        private const string RegionStoreKey = "PORTAL_REGION";

        private readonly ILogger<SessionService> _logger;
        private readonly ISecureStorage _secureStorage;
        private readonly IPreferences _preferences;
        private readonly IRestoreFlowService _restoreFlowService;
        private readonly INotificationService _notificationService;
        private readonly IMvxNavigationService _navigationService;

        private SessionModel _sessionModel;
        private PortalRegion _portalRegion;

        /// <summary>
        /// Set once Init finishes, whatever it found; ThrowIfNotInitialized checks it.
        /// </summary>
        private bool _initialized;
        private bool _loggedIn;
        /// <summary>
        /// True when the NOT_FIRST_LOGIN preference existed at Init, or after the first
        /// StartSession on this device.
        /// </summary>
        private bool _previouslyLoggedIn;


        public SessionService(ILogger<SessionService> logger, ISecureStorage secureStorage, IPreferences preferences, IMvxNavigationService navigationService, IRestoreFlowService restoreFlowService, INotificationService notificationService)
        {
            _logger = logger;
            _secureStorage = secureStorage;
            _preferences = preferences;
            _restoreFlowService = restoreFlowService;
            _notificationService = notificationService;
            _navigationService = navigationService;
        }

        #region Properties

        public bool LoggedIn
        {
            get
            {
                ThrowIfNotInitialized();
                return _loggedIn;
            }
            private set => _loggedIn = value;
        }

        public bool PreviouslyLoggedIn
        {
            get
            {
                ThrowIfNotInitialized();
                return _previouslyLoggedIn;
            }
            private set => _previouslyLoggedIn = value;
        }

        /// <summary>
        /// Reads _sessionModel without a null check, so it needs a loaded or started session. After
        /// EndSession or a failed load the model is null.
        /// </summary>
        public string Username
        {
            get
            {
                ThrowIfNotInitialized();
                return _sessionModel.Username;
            }
        }

        /// <summary>
        /// Unlike the other session getters, it uses null-conditional access, so it yields null
        /// instead of throwing when there is no session or no user data.
        /// </summary>
        public UserType? UserType
        {
            get
            {
                ThrowIfNotInitialized();
                return _sessionModel?.UserData?.UserType;
            }
        }

        /// <summary>
        /// Not guarded by Init. It holds the type's default until Init loads a stored region or
        /// UpdateRegion sets one.
        /// </summary>
        public PortalRegion Region
        {
            get => _portalRegion;
        }

        public string RefreshToken
        {
            get
            {
                ThrowIfNotInitialized();
                return _sessionModel.RefreshToken;
            }
        }

        public string AccessToken
        {
            get
            {
                ThrowIfNotInitialized();
                return _sessionModel.AccessToken;
            }
        }

        public UserData UserData
        {
            get
            {
                ThrowIfNotInitialized();
                return _sessionModel.UserData;
            }
        }

        public bool ThirdPartyUser
        {
            get
            {
                ThrowIfNotInitialized();
                return _sessionModel.ThirdPartyUser;
            }
        }

        #endregion

        /// <summary>
        /// Loads state from storage once at startup. With no stored session JSON it returns early,
        /// so the stored region is not read in that case. A session that fails to parse is logged
        /// and treated as logged out. The finally block still marks the service initialized and
        /// reads the first-login preference, so callers can proceed. Any failure reading or parsing
        /// the region is logged and leaves _portalRegion unchanged.
        /// </summary>
        public async Task Init()
        {
            var jsonSession = await _secureStorage.GetAsync(AuthStoreKey);
            if (string.IsNullOrWhiteSpace(jsonSession))
            {
                LoggedIn = false;
                _initialized = true;
                _previouslyLoggedIn = _preferences.ContainsKey("NOT_FIRST_LOGIN");
                return;
            }

            try
            {
                _sessionModel = JsonConvert.DeserializeObject<SessionModel>(jsonSession);
                LoggedIn = true;
            }
            catch (Exception e)
            {
                LoggedIn = false;
                _logger.LogError(e, "Failed to deserialize session model");
            }
            finally
            {
                _initialized = true;
                _previouslyLoggedIn = _preferences.ContainsKey("NOT_FIRST_LOGIN");
            }

            try
            {
                var regionJson = await _secureStorage.GetAsync(RegionStoreKey);
                _portalRegion = JsonConvert.DeserializeObject<PortalRegion>(regionJson);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Failed to deserialize region");
            }
        }

        /// <summary>
        /// Starts operating session
        /// </summary>
        /// <param name="username"></param>
        /// <param name="refreshToken"></param>
        /// <param name="accessToken"></param>
        public async Task StartSession(string username, string accessToken, string refreshToken, UserData userData, bool thirdPartyUser = false)
        {
            ThrowIfNotInitialized();

            var sessionModel = new SessionModel
            {
                AccessToken = accessToken,
                RefreshToken = refreshToken,
                Username = username,
                UserData = userData,
                ThirdPartyUser = thirdPartyUser
            };

            // Storage is written before the in-memory model and LoggedIn change, so if the write
            // throws, the service still reflects the previous session.
            await _secureStorage.SetAsync(AuthStoreKey, JsonConvert.SerializeObject(sessionModel));
            _sessionModel = sessionModel;
            LoggedIn = true;

            _logger.LogTrace("Session Started");

            // Only the first login on the device sets the preference. Later calls return here,
            // where _previouslyLoggedIn is already true from Init or an earlier call.
            if (_preferences.ContainsKey("NOT_FIRST_LOGIN"))
                return;

            // Save that user has logged in before
            _preferences.Set("NOT_FIRST_LOGIN", true);
            _previouslyLoggedIn = true;
        }

        /// <summary>
        /// Updates an existing session after a token refresh. Expects <see cref="SessionService"/> to be configured prior to call.
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="refreshToken"></param>
        public async Task UpdateTokens(string accessToken, string refreshToken)
        {
            ThrowIfNotInitialized();

            // Mutates the current model in place and rewrites the whole JSON, so a session must
            // already exist. User data and the third-party flag are kept.
            _sessionModel.AccessToken = accessToken;
            _sessionModel.RefreshToken = refreshToken;

            await _secureStorage.SetAsync(AuthStoreKey, JsonConvert.SerializeObject(_sessionModel));

            _logger.LogTrace("Session Tokens Updated");
        }

        public async Task UpdateUserData(UserData userData)
        {
            ThrowIfNotInitialized();

            // Replaces only the user data on the existing model and re-persists the full model;
            // the tokens stay as they are.
            _sessionModel.UserData = userData;

            await _secureStorage.SetAsync(AuthStoreKey, JsonConvert.SerializeObject(_sessionModel));

            _logger.LogTrace("Session Tokens Updated");
        }

        /// <summary>
        /// Updates the portal region to use.
        /// </summary>
        /// <param name="region"></param>
        public async Task UpdateRegion(PortalRegion region)
        {
            // Needs no Init and is stored under its own key, so it can be set before any session
            // starts.
            _portalRegion = region;
            await _secureStorage.SetAsync(RegionStoreKey, JsonConvert.SerializeObject(_portalRegion));

            _logger.LogTrace("Portal Region Updated");
        }

        /// <summary>
        /// Ends session, wiping previous user data
        /// </summary>
        public void EndSession()
        {
            // Clears memory first, then storage, notifications and the saved test flow.
            // Preferences are untouched, so NOT_FIRST_LOGIN and every user's stored PIN survive
            // and PreviouslyLoggedIn keeps its value.
            _logger.LogTrace("Clearing user data");
            _sessionModel = null;
            LoggedIn = false;
            _secureStorage.Remove(AuthStoreKey);
            _secureStorage.Remove(RegionStoreKey);
            _notificationService.CancelAllNotifications();
            _restoreFlowService.ClearSavedFlowState();

            _logger.LogTrace("Session Ended");
        }

        public async Task EndSessionAndGoToLogin()
        {
            EndSession();

            await _navigationService.Navigate<LoginViewModel>();
        }

        /// <summary>
        /// Looks up the PIN for the current user's Id in the device-wide map and returns null when
        /// that user has none. Reading UserData requires Init and a session.
        /// </summary>
        public string GetSecurityPin()
        {
            var pins = GetPins();
            if (pins.TryGetValue(UserData.Id, out var pin))
                return pin;
            else
                return null;
        }

        /// <summary>
        /// Read-modify-write of the whole map. For example, with {7:"1234"} stored and user 9
        /// setting "5678", it saves {7:"1234", 9:"5678"} and leaves other users' PINs intact.
        /// </summary>
        public void UpdateSecurityPin(string pin)
        {
            var pins = GetPins();
            pins[UserData.Id] = pin;
            SetPins(pins);
        }

        /// <summary>
        /// Removing an Id that has no entry leaves the map unchanged but still rewrites it.
        /// </summary>
        public void DeleteSecurityPin()
        {
            var pins = GetPins();
            pins.Remove(UserData.Id);
            SetPins(pins);
        }

        #region Private Methods

        /// <summary>
        /// All users' PINs share one preference holding a JSON object keyed by user Id. An empty or
        /// missing value gives a new empty map.
        /// </summary>
        private Dictionary<int, string> GetPins()
        {
            var pinsValue = _preferences.Get("Clinical_Access_Pins", null);
            if (!string.IsNullOrWhiteSpace(pinsValue))
            {
                return JsonConvert.DeserializeObject<Dictionary<int, string>>(pinsValue);
            }
            else
            {
                return new Dictionary<int, string>();
            }
        }

        private void SetPins(Dictionary<int, string> pins)
        {
            _preferences.Set("Clinical_Access_Pins", JsonConvert.SerializeObject(pins));
        }

        /// <summary>
        /// CallerMemberName fills in the calling member, for example Username for that getter, so
        /// the exception names what was read too early.
        /// </summary>
        private void ThrowIfNotInitialized([CallerMemberName] string memberName = "")
        {
            if (!_initialized)
            {
                throw new InvalidOperationException($"SessionService {memberName} access before calling SessionService.Init()");
            }
        }
        #endregion
    }
}
