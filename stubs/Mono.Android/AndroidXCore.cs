// Stand-in for Mono.Android (the Android host): AndroidX.Core's notification builder and manager,
// over the device's notification manager (see Notifications.cs).
using Android.App;
using Android.Content;

namespace AndroidX.Core.App
{
    public class NotificationCompat : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            private readonly Notification _notification = new Notification();

            public Builder(Context context, string channelId)
            {
                _notification.ChannelId = channelId;
            }

            public Builder SetContentTitle(string title)
            {
                _notification.Extras.PutString(Notification.ExtraTitle, title);
                return this;
            }

            public Builder SetContentText(string text)
            {
                _notification.Extras.PutString(Notification.ExtraText, text);
                return this;
            }

            public Builder SetSmallIcon(int icon)
            {
                _notification.Icon = icon;
                return this;
            }

            public Builder SetAutoCancel(bool autoCancel)
            {
                if (autoCancel)
                    _notification.Flags |= NotificationFlags.AutoCancel;
                else
                    _notification.Flags &= ~NotificationFlags.AutoCancel;
                return this;
            }

            public Builder SetContentIntent(PendingIntent intent)
            {
                _notification.ContentIntent = intent;
                return this;
            }

            /// <summary>A notification with what was set; the builder may go on to make another.</summary>
            public Notification Build()
            {
                // Only the channel, icon, flags, content intent and the string extras carry over,
                // while AndroidX's builder also fills in other fields, such as the posting time.
                var built = new Notification
                {
                    ChannelId = _notification.ChannelId,
                    Icon = _notification.Icon,
                    Flags = _notification.Flags,
                    ContentIntent = _notification.ContentIntent
                };
                foreach (var key in _notification.Extras.KeySet())
                    built.Extras.PutString(key, _notification.Extras.GetString(key));
                return built;
            }
        }
    }

    public sealed class NotificationManagerCompat : Java.Lang.Object
    {
        private readonly NotificationManager _manager;

        private NotificationManagerCompat(NotificationManager manager)
        {
            _manager = manager;
        }

        public static NotificationManagerCompat From(Context context) =>
            new NotificationManagerCompat((NotificationManager)context.GetSystemService(Context.NotificationService));

        public void Notify(int id, Notification notification) => _manager.Notify(id, notification);

        public void Cancel(int id) => _manager.Cancel(id);

        public void CancelAll() => _manager.CancelAll();
    }
}
