/*
 * Hosts the app's MvvmCross Forms activity and reads launch data handed over by a partner app.
 * OnCreate initialises the MvvmCross setup and resets WrapperData. When the launch intent has both
 * an action and extras, GetDataFromWrapper fills WrapperData from the link's query parameters or a
 * "json" extra, and only a true result leads to SyncroniseWrapperEntry. SetUpPushNotifications
 * then stores the Firebase token and creates the channel that NotificationReception posts to.
 * Stopping and restarting the activity are broadcast through MessagingCenter.
 */
using Xamarin.Forms;
using Android.App;
using Android.Content.PM;
using Firebase.Iid;
using Android;
using Android.Runtime;
using Xamarin.Essentials;
using Android.Util;
using Android.Gms.Common;
using Xamarin.Forms.Platform.Android;
using ZXing;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Extensions.Logging;
using Ralvolix.Core.Data;
using Android.Content;
using System.Collections.Generic;
using Ralvolix.Droid.Constants;
using Newtonsoft.Json;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using MvvmCross.Forms.Platforms.Android.Views;
using Android.Gms.Common.Apis;
using Android.OS;
using System.Linq;
using Ralvolix.Core.Enums;
using Ralvolix.Core.Interfaces;
using Ralvolix.Core.ViewModels.Main;
using MvvmCross.Forms.Presenters;
using MvvmCross.Platforms.Android;
using MvvmCross.Platforms.Android.Core;
using MvvmCross.Core;
using AndroidX.AppCompat.App;
using Android.Views;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.Platforms.Android.Views.Base;
using MvvmCross.Forms.Views;
using System.Net.Http;
using MvvmCross;

namespace Ralvolix.Droid.Views {


    /// <summary>
    /// With SingleTop, a launch while the activity is on top reaches OnNewIntent instead of a
    /// second instance. The first filter accepts links with scheme wrapper and host login; the
    /// second accepts the named launch action.
    /// </summary>
    [Activity(
        Label = "IBDoc",
        Theme = "@style/AppTheme",
        ScreenOrientation = ScreenOrientation.Portrait,
        LaunchMode = LaunchMode.SingleTop,
        Exported = true,
        Name = "ralvolix.CalApp.LoginActivity"
        )]
    [IntentFilter(new[] { Android.Content.Intent.ActionView },
         Categories = new[] {
             Android.Content.Intent.CategoryDefault,
             Android.Content.Intent.CategoryBrowsable },
         DataScheme = "wrapper",
         DataHost = "login")]

    [IntentFilter(new[] { "ralvolix.CalApp.LoginActivity.action.LAUNCH" },
     Categories = new[]
     {
        Android.Content.Intent.CategoryDefault
     }
	)]
    public class MainActivity : MvxFormsAppCompatActivity<MainViewModel> {
        public MainActivity() {
            this.AddEventListeners();
        }

        // Essentials receives the results first, so its own pending permission requests can
        // complete.
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults) {
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
        protected override void OnCreate(Bundle bundle) {
            Log.Debug("MainActivity", "OnCreate Called");
            // The MvvmCross setup and the tab and toolbar layouts must be in place before
            // base.OnCreate builds the Forms views.
            MvxAndroidSetupSingleton.EnsureSingletonAvailable(this).EnsureInitialized();
			FormsAppCompatActivity.TabLayoutResource = Resource.Layout.Tabbar;
			FormsAppCompatActivity.ToolbarResource = Resource.Layout.Toolbar;
			base.OnCreate(bundle);
            WrapperData.WipeWrapperData();
            // A partner app starts the app by its link or its launch action; a tapped push message
            // starts it by class, with the message's data as extras, and is no partner launch.
            if (Intent.Extras != null && Intent.Action != null) {
                var wrapperHelperService = Mvx.IoCProvider.Resolve<IWrapperHelperService>();
                // A launch already answered with 101 is not signed in, or it would be answered twice.
                if (GetDataFromWrapper(wrapperHelperService))
                    wrapperHelperService.SyncroniseWrapperEntry();
            }
                
            // Push notifications
            SetUpPushNotifications();
        }

        protected override void OnNewIntent(Intent intent) {
            Log.Debug("MainActivity", "OnNewIntent Called");
            MvxAndroidSetupSingleton.EnsureSingletonAvailable(this).EnsureInitialized();
            // A new intent only ensures setup here, and its extras are not parsed for partner data
            // as they are in OnCreate.
            base.OnNewIntent(intent);
        }

        // Returns true when launch data was read, and false after it has already answered the
        // partner with error 101. A link launch always returns true. A "json" launch returns false
        // when that extra is missing or empty, or lacks WrapperCallbackPackage,
        // WrapperCallbackClass, Username or Token.
        private bool GetDataFromWrapper(IWrapperHelperService wrapperHelperService) {

            var jsonStr = string.Empty;
            string pcName = string.Empty;
            string serverAdr = string.Empty;
            string returnUrl = string.Empty;
            string uname = string.Empty;
            string token = string.Empty;
            // Set before any check, so it stays true even when the method returns false.
            WrapperData.IsWrapper = true;
            if (Intent.Data != null) {
                WrapperData.IsWebWrapper = true;

                pcName = Intent.Data.GetQueryParameter("testType");
                serverAdr = Intent.Data.GetQueryParameter("server");
                // A link with testType or server is a web launch, and a link with neither is
                // treated as legacy below. Both kinds keep username and token only when returnURL
                // is not blank; for example, ?server=x&username=u stores only the server.
                if (!string.IsNullOrEmpty(pcName) || !string.IsNullOrEmpty(serverAdr)) {
                      returnUrl = Intent.Data.GetQueryParameter("returnURL");
                      uname = Intent.Data.GetQueryParameter("username");
                      token = Intent.Data.GetQueryParameter("token");


                    if (!string.IsNullOrWhiteSpace(returnUrl)) {
                        WrapperData.ReturnUrl = returnUrl;
                        WrapperData.Username = uname;
                        WrapperData.ApiToken = token;
                    }
                    if (!string.IsNullOrEmpty(pcName)) {
                        WrapperData.IntendedTestType = pcName;
                    }
                    if (!string.IsNullOrEmpty(serverAdr))
                    {
                     
                        WrapperData.Server = serverAdr;
                    }
                    return true;
                }
                // IsWebWrapper was already set above, so a legacy link is marked as both web and
                // legacy.
                WrapperData.IsLegacyWrapper = true;

                returnUrl = Intent.Data.GetQueryParameter("returnURL");
                uname = Intent.Data.GetQueryParameter("username");
                token = Intent.Data.GetQueryParameter("token");
                if (!string.IsNullOrWhiteSpace(returnUrl)) 
                {
                    WrapperData.ReturnUrl = returnUrl;
                    WrapperData.Username = uname;
                    WrapperData.ApiToken = token;
                }
                return true;

            }
            jsonStr = Intent.Extras.GetString("json");
            if (jsonStr != null && jsonStr != string.Empty) {
                // Semicolons become commas before parsing, so {"a":"1";"b":"2"} parses as two
                // pairs. A semicolon inside a value is changed too.
                jsonStr = jsonStr.Replace(';', ',');
                var jsonRes = JsonConvert.DeserializeObject<Dictionary<string, string>>(jsonStr);
                if (jsonRes.ContainsKey("server")) {
                    serverAdr = jsonRes["server"];
                    WrapperData.Server = serverAdr;
                }
                if (jsonRes.ContainsKey("testType"))
                {
                    pcName = jsonRes["testType"];
                    WrapperData.IntendedTestType = pcName;
                }
                // Legacy means that server and testType were both absent or empty.
                if (string.IsNullOrEmpty (serverAdr) && string.IsNullOrEmpty(pcName)) { 
                    WrapperData.IsLegacyWrapper = true;
                }

                // The callback package, callback class, username and token are checked in this
                // order. The first missing one answers 101 and stops, leaving the values read so
                // far in WrapperData.
                if (jsonRes.ContainsKey("WrapperCallbackPackage")) {
                    WrapperData.WrapperCallbackPackage = jsonRes["WrapperCallbackPackage"];
                } else {
                    wrapperHelperService.ReturnToWrapper(false, (EWrapperError)101);
                    return false;
                }

                if (jsonRes.ContainsKey("WrapperCallbackClass")) {
                    WrapperData.WrapperCallbackClass = jsonRes["WrapperCallbackClass"];
                } else {
                    wrapperHelperService.ReturnToWrapper(false, (EWrapperError)101);
                    return false;
                }

                if (jsonRes.ContainsKey("Username")) {
                    uname = jsonRes["Username"];
                    WrapperData.Username = uname;
                }
                else
                {
                    wrapperHelperService.ReturnToWrapper(false, (EWrapperError)101);
                    return false;
                }

                if (jsonRes.ContainsKey("Token"))
                {
                    WrapperData.ApiToken = jsonRes["Token"];
                }
                else
                {
                    wrapperHelperService.ReturnToWrapper(false, (EWrapperError)101);
                    return false;
                }
                
            } else {
                wrapperHelperService.ReturnToWrapper(false, (EWrapperError)101);
                return false;
            }
            return true;
        }

        private void SetUpPushNotifications() {
            // The token is stored as read, without waiting for a refresh.
            var refreshedToken = FirebaseInstanceId.Instance.Token;
            Log.Debug("MainActivity", "Registration token: " + refreshedToken);
            Core.Data.Shared.PushNotificationToken = refreshedToken;

            if (Intent.Extras != null) {
                foreach (var key in Intent.Extras.KeySet()) {
                    Log.Debug("MainActivity", "Key: {0}", key);
                }
            }
            // The channel is needed only on Android 8 and later, and is created here only when
            // Play Services are present.
            if (IsPlayServicesAvailable()) {
                // Android 8 required to set Notification Channel
                if (Android.OS.Build.VERSION.SdkInt < Android.OS.BuildVersionCodes.O)
                    return;
                var channel = new Android.App.NotificationChannel(GeneralAndroidConstants.ChannelId, "FCM Notifications", Android.App.NotificationImportance.High) {
                    Description = "Firebase Cloud Messages appear in this channel"
                };
                var manager = (Android.App.NotificationManager)GetSystemService(Android.Content.Context.NotificationService);
                // Creating it only when no channel has the same id keeps a single channel across
                // launches.
                if (manager?.NotificationChannels != null) 
                {
                    if (manager?.NotificationChannels.AsQueryable().Count(x => x.Id == channel.Id) == 0) 
                    { 
                        manager.CreateNotificationChannel(channel);
                    }
                }
            }
        }
        // Any code other than Success returns false, but only user-resolvable errors are logged.
        private bool IsPlayServicesAvailable() {
            var googleApiAvailability = GoogleApiAvailability.Instance;
            var resultCode = googleApiAvailability.IsGooglePlayServicesAvailable(this);
            if (resultCode != ConnectionResult.Success) {
                if (googleApiAvailability.IsUserResolvableError(resultCode))
                    Log.Warn("GoogleServices not available: ", googleApiAvailability.GetErrorString(resultCode));
                return false;
            }
            return true;
        }
        protected override void OnStop() {
            base.OnStop();
            // Subscribers must match the sender "App" and these exact message strings.
            MessagingCenter.Send("App", "APP_BACKGROUNDED");
        }
        protected override void OnRestart() {
            base.OnRestart();
            MessagingCenter.Send("App", "APP_FOREGROUNDED");
        }
		// Forms, Essentials and ZXing are initialised before the base app start brings up the
		// Forms app.
		protected override void RunAppStart(Bundle bundle) {
			Forms.Init(this, bundle);
			Xamarin.Essentials.Platform.Init(this, bundle);
			global::ZXing.Net.Mobile.Forms.Android.Platform.Init();
			base.RunAppStart(bundle);
		}
	}
}
