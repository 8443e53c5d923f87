using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Ralvolix.Core.Interfaces
{
    /// <summary>
    /// The platform permission to post notifications.
    /// </summary>
    public interface IPostNotificationsPermission
    {
        Task<PermissionStatus> CheckStatusAsync();

        Task<PermissionStatus> RequestAsync();
    }
}
