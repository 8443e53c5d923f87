// Stand-in for Xamarin.Essentials (not usable off Android): permissions are granted unless the permission
// class name is listed in ESSENTIALS_DENIED_PERMISSIONS (comma separated, e.g. "CalendarWrite,Camera").
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum PermissionStatus
    {
        Unknown = 0,
        Denied = 1,
        Granted = 3
    }

    public static class Permissions
    {
        public static Task<PermissionStatus> CheckStatusAsync<TPermission>()
            where TPermission : BasePermission, new() =>
            new TPermission().CheckStatusAsync();

        public static Task<PermissionStatus> RequestAsync<TPermission>()
            where TPermission : BasePermission, new() =>
            new TPermission().RequestAsync();

        public abstract class BasePermission
        {
            public abstract Task<PermissionStatus> CheckStatusAsync();

            public abstract Task<PermissionStatus> RequestAsync();
        }

        /// <summary>
        /// A permission that the device answers by its class name: granted unless denied in the
        /// environment. A request writes the answer to the device log.
        /// </summary>
        public class BasePlatformPermission : BasePermission
        {
            public override Task<PermissionStatus> CheckStatusAsync() => Task.FromResult(Status());

            public override Task<PermissionStatus> RequestAsync()
            {
                var status = Status();
                DeviceLog.Write("Permissions", GetType().Name + " requested: " + status);
                return Task.FromResult(status);
            }

            private PermissionStatus Status()
            {
                var denied = HostSettings.Get("ESSENTIALS_DENIED_PERMISSIONS", string.Empty)
                    .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                var name = GetType().Name;
                return denied.Any(d => string.Equals(d, name, StringComparison.OrdinalIgnoreCase))
                    ? PermissionStatus.Denied
                    : PermissionStatus.Granted;
            }
        }

        public class Camera : BasePlatformPermission
        {
        }

        public class CalendarWrite : BasePlatformPermission
        {
        }
    }
}
