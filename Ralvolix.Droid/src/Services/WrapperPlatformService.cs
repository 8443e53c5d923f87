using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Util;
using MvvmCross.Platforms.Android;
using Newtonsoft.Json;
using Ralvolix.Core.Data;
using Ralvolix.Core.Enums;
using Ralvolix.Core.Interfaces;

namespace Ralvolix.Droid.Services
{
    /// <summary>
    /// Hands control back to the partner app that launched this one (MainActivity reads the launch
    /// into WrapperData), with the outcome: whether a result was uploaded, and the error code.
    /// A partner app that launched it with the LAUNCH action named the activity to call back
    /// (WrapperCallbackPackage, WrapperCallbackClass): that activity is started with the outcome as
    /// a "json" extra, as the launch came. A launch by deep link with a returnURL is answered by
    /// opening that address with the outcome as query parameters ("uploaded", "error").
    /// </summary>
    public class WrapperPlatformService : IWrapperPlatformService
    {
        private const string Tag = "WrapperPlatformService";

        private readonly IMvxAndroidCurrentTopActivity _topActivity;

        public WrapperPlatformService(IMvxAndroidCurrentTopActivity topActivity)
        {
            _topActivity = topActivity;
        }

        public void ReturnToWrapper(bool uploaded, EWrapperError wrapperError)
        {
            var error = ((int)wrapperError).ToString(System.Globalization.CultureInfo.InvariantCulture);
            Intent intent;
            if (!string.IsNullOrEmpty(WrapperData.WrapperCallbackPackage) && !string.IsNullOrEmpty(WrapperData.WrapperCallbackClass))
            {
                intent = new Intent();
                intent.SetClassName(WrapperData.WrapperCallbackPackage, WrapperData.WrapperCallbackClass);
                intent.PutExtra("json", JsonConvert.SerializeObject(new Dictionary<string, string>
                {
                    ["Uploaded"] = uploaded ? "true" : "false",
                    ["Error"] = error
                }));
            }
            else if (!string.IsNullOrWhiteSpace(WrapperData.ReturnUrl))
            {
                var returnUrl = WrapperData.ReturnUrl.Trim();
                var separator = returnUrl.Contains("?") ? "&" : "?";
                var uri = Android.Net.Uri.Parse(returnUrl + separator + "uploaded=" + (uploaded ? "true" : "false") + "&error=" + error);
                intent = new Intent(Intent.ActionView, uri);
            }
            else
            {
                Log.Warn(Tag, "The launch named no app to return to; outcome uploaded=" + uploaded + ", error=" + error + " not sent");
                return;
            }

            Activity activity = _topActivity?.Activity;
            if (activity == null)
                intent.AddFlags(ActivityFlags.NewTask);
            Log.Debug(Tag, "Returning to the partner app: " + intent + " uploaded=" + uploaded + ", error=" + error);
            try
            {
                ((Context)activity ?? Application.Context).StartActivity(intent);
            }
            catch (Exception e)
            {
                // No app on the device takes the intent.
                Log.Warn(Tag, "Could not return to the partner app: " + e.Message);
            }
        }
    }
}
