using System.Threading.Tasks;
using Android.OS;
using Ralvolix.Core.Interfaces;
using Xamarin.Essentials;

namespace Ralvolix.Droid.Services
{
    /// <summary>
    /// Android's POST_NOTIFICATIONS permission, asked for at startup. It is a runtime permission from
    /// Android 13 (API 33) on; before that an app may always post notifications.
    /// </summary>
    public class PostNotificationsPermission : Permissions.BasePlatformPermission, IPostNotificationsPermission
    {
        private static bool IsRuntimePermission => Build.VERSION.SdkInt >= BuildVersionCodes.Tiramisu;

        public override Task<PermissionStatus> CheckStatusAsync() =>
            IsRuntimePermission ? base.CheckStatusAsync() : Task.FromResult(PermissionStatus.Granted);

        public override Task<PermissionStatus> RequestAsync() =>
            IsRuntimePermission ? base.RequestAsync() : Task.FromResult(PermissionStatus.Granted);
    }
}
