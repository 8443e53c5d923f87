/*
 * Process-wide mutable holder for the push notification token. It is empty until something assigns
 * it.
 */
namespace Ralvolix.Core.Data
{
    public static class Shared
    {
        public static string PushNotificationToken { get; set; } = string.Empty;
    }
}
