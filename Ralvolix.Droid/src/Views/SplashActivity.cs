/*
 * Portrait launcher activity with the splash theme. Once MvvmCross setup has run, it opens
 * MainActivity instead of running the default app start. NoHistory keeps the splash off the back
 * stack, so pressing back never returns to it.
 */
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Gms.Common;
using Android.OS;
using Android.Util;
using AndroidX.Core.App;
using Ralvolix.Droid;
using Firebase;
using Firebase.Messaging;
using Microsoft.Extensions.Logging;
using MvvmCross;
using MvvmCross.Forms.Platforms.Android.Views;
using MvvmCross.Forms.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Ralvolix.Droid.Views
{
	[Activity(
		NoHistory = true,
		MainLauncher = true,
		Theme = "@style/AppTheme.Splash",
		Icon = "@mipmap/ic_launcher",
		Label = "@string/app_name",
		ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait
		)]
	public class SplashActivity : MvxFormsSplashScreenActivity<Setup, Ralvolix.Core.App, Ralvolix.UI.App> 
	{

		/// <summary>
		/// Overriding without calling base replaces the default start step with a plain launch of
		/// MainActivity, finished synchronously.
		/// </summary>
		protected override Task RunAppStartAsync(Bundle bundle)
		{
			StartActivity(typeof(MainActivity));
			return Task.CompletedTask;
		}
	}
}
