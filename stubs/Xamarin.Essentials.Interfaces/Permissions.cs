// Stand-in for Xamarin.Essentials.Interfaces (not served): IPermissions and its implementation over Xamarin.Essentials.Permissions.
using System.Threading.Tasks;

namespace Xamarin.Essentials.Interfaces
{
    /// <summary>
    /// Only RequestAsync is here; CheckStatusAsync and ShouldShowRationale are absent, unlike the
    /// library.
    /// </summary>
    public interface IPermissions
    {
        Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : Permissions.BasePermission, new();
    }

    public class PermissionsImplementation : IEssentialsImplementation, IPermissions
    {
        public Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : Permissions.BasePermission, new() =>
            Permissions.RequestAsync<TPermission>();
    }
}
