/*
 * Shared read-only identifiers: a channel id string and a numeric notification id.
 */
namespace Ralvolix.Droid.Constants {
    public static class GeneralAndroidConstants {
        public static readonly string ChannelId = "ibdoc_notification_channel";
        public static readonly int NotificationId = 100;
    }
}
