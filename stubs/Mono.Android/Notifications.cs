// Stand-in for Mono.Android (the Android host): notification channels, notifications and the
// pending intents they carry. The device has one notification shade: posting a notification writes
// it to the device log (tag NotificationShade) with its channel, title and text, and keeps it in
// the list of active notifications that the host reads (NotificationShade) until it is cancelled
// or tapped. From Android 8 (API 26) on, a notification whose channel was not created is dropped.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;

namespace Android.Content
{
    public partial class Context
    {
        public const string NotificationService = "notification";
        public const string AlarmService = "alarm";

        /// <summary>The device's notification manager or alarm manager by name; null for other names.</summary>
        public virtual Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case NotificationService:
                    return Android.App.NotificationManager.Device;
                case AlarmService:
                    return Android.App.NotificationShade.Alarms;
                default:
                    return null;
            }
        }
    }
}

namespace Android.App
{
    public enum NotificationImportance
    {
        Unspecified = -1000,
        None = 0,
        Min = 1,
        Low = 2,
        Default = 3,
        High = 4,
        Max = 5
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }

        public string Name { get; set; }

        public NotificationImportance Importance { get; set; }

        public string Description { get; set; }
    }

    [Flags]
    public enum NotificationFlags
    {
        ShowLights = 1,
        OngoingEvent = 2,
        InsistentOnly = 4,
        OnlyAlertOnce = 8,
        AutoCancel = 16,
        NoClear = 32
    }

    /// <summary>A built notification: its channel, icon, title and text (in Extras) and what a tap does.</summary>
    public class Notification : Java.Lang.Object
    {
        public const string ExtraTitle = "android.title";
        public const string ExtraText = "android.text";

        public string ChannelId { get; internal set; }

        public Bundle Extras { get; } = new Bundle();

        public int Icon { get; set; }

        public NotificationFlags Flags { get; set; }

        public PendingIntent ContentIntent { get; set; }

        /// <summary>Milliseconds since 1970 UTC.</summary>
        public long When { get; set; } = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    }

    /// <summary>The device's notification manager (Context.NotificationService).</summary>
    public class NotificationManager : Java.Lang.Object
    {
        internal static readonly NotificationManager Device = new NotificationManager();

        private readonly object _gate = new object();
        private readonly List<NotificationChannel> _channels = new List<NotificationChannel>();
        private readonly List<Android.Service.Notification.StatusBarNotification> _active = new List<Android.Service.Notification.StatusBarNotification>();

        private NotificationManager()
        {
        }

        /// <summary>A copy of the channels that the app created.</summary>
        public IList<NotificationChannel> NotificationChannels
        {
            get
            {
                lock (_gate)
                    return _channels.ToList();
            }
        }

        /// <summary>Creates the channel, or renames and redescribes the one with its id.</summary>
        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (_gate)
            {
                var existing = _channels.FirstOrDefault(c => c.Id == channel.Id);
                if (existing != null)
                {
                    existing.Name = channel.Name;
                    existing.Description = channel.Description;
                    return;
                }
                _channels.Add(channel);
            }
            Android.Util.Log.Debug("NotificationManager", "channel " + channel.Id + " (" + channel.Name + ", " + channel.Importance + ") created");
        }

        public NotificationChannel GetNotificationChannel(string channelId)
        {
            lock (_gate)
                return _channels.FirstOrDefault(c => c.Id == channelId);
        }

        /// <summary>Shows the notification in the shade, in place of one shown with the same id.</summary>
        public void Notify(int id, Notification notification)
        {
            var title = notification.Extras.GetString(Notification.ExtraTitle);
            var text = notification.Extras.GetString(Notification.ExtraText);
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                var channel = GetNotificationChannel(notification.ChannelId);
                if (channel == null)
                {
                    Android.Util.Log.Warn("NotificationService", "No Channel found for channelId=" + notification.ChannelId + ", id=" + id + ": not shown (" + title + ")");
                    return;
                }
                if (channel.Importance == NotificationImportance.None)
                    return;
            }
            var posted = new Android.Service.Notification.StatusBarNotification(id, notification, Application.Context.PackageName);
            lock (_gate)
            {
                _active.RemoveAll(n => n.Id == id);
                _active.Add(posted);
            }
            Android.Util.Log.Debug("NotificationShade", "[" + notification.ChannelId + "] " + title + ": " + text + " (id " + id + ")");
            NotificationShade.RaiseChanged();
        }

        public void Cancel(int id)
        {
            int removed;
            lock (_gate)
                removed = _active.RemoveAll(n => n.Id == id);
            if (removed > 0)
                NotificationShade.RaiseChanged();
        }

        public void CancelAll()
        {
            int removed;
            lock (_gate)
            {
                removed = _active.Count;
                _active.Clear();
            }
            if (removed > 0)
                NotificationShade.RaiseChanged();
        }

        /// <summary>The notifications in the shade, oldest first.</summary>
        public Android.Service.Notification.StatusBarNotification[] GetActiveNotifications()
        {
            lock (_gate)
                return _active.ToArray();
        }
    }

    /// <summary>
    /// The host's hook for the notification shade: what it shows, and the user's tap on a
    /// notification (its content intent is sent, and it goes away when it cancels itself on tap).
    /// </summary>
    public static class NotificationShade
    {
        internal static readonly AlarmManager Alarms = new AlarmManager();

        /// <summary>Raised when a notification was posted or removed.</summary>
        public static event EventHandler Changed;

        public static Android.Service.Notification.StatusBarNotification[] Active => NotificationManager.Device.GetActiveNotifications();

        /// <summary>The device's alarms, as Context.AlarmService gives them.</summary>
        public static AlarmManager AlarmManager => Alarms;

        /// <summary>Taps the notification with the id; false when the shade has none.</summary>
        public static bool Tap(int id)
        {
            var posted = Active.FirstOrDefault(n => n.Id == id);
            if (posted == null)
                return false;
            if ((posted.Notification.Flags & NotificationFlags.AutoCancel) != 0)
                NotificationManager.Device.Cancel(id);
            posted.Notification.ContentIntent?.Send();
            return true;
        }

        internal static void RaiseChanged()
        {
            Changed?.Invoke(null, EventArgs.Empty);
        }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        Mutable = 0x02000000,
        Immutable = 0x04000000,
        UpdateCurrent = 0x08000000,
        CancelCurrent = 0x10000000,
        NoCreate = 0x20000000,
        OneShot = 0x40000000
    }

    /// <summary>
    /// An intent that the system sends later for the app: starts an activity (GetActivity) or is
    /// delivered to the broadcast receiver class it names (GetBroadcast), on the main loop. Two
    /// are equal when they are of one kind, with one request code, for the same component, action
    /// and data, as Android matches them.
    /// </summary>
    public sealed class PendingIntent : Java.Lang.Object
    {
        private enum Kind
        {
            Activity,
            Broadcast
        }

        private readonly Kind _kind;
        private readonly Context _context;
        private readonly int _requestCode;
        private readonly Intent _intent;

        private PendingIntent(Kind kind, Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            // From Android 12 on, each pending intent says whether it may be changed.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.S && (flags & (PendingIntentFlags.Immutable | PendingIntentFlags.Mutable)) == 0)
                throw new ArgumentException("Targeting S+ (version 31 and above) requires that one of FLAG_IMMUTABLE or FLAG_MUTABLE be specified when creating a PendingIntent.");
            _kind = kind;
            _context = context;
            _requestCode = requestCode;
            _intent = intent;
        }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) =>
            new PendingIntent(Kind.Activity, context, requestCode, intent, flags);

        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) =>
            new PendingIntent(Kind.Broadcast, context, requestCode, intent, flags);

        /// <summary>Performs the operation: starts the activity, or delivers the broadcast on the main loop.</summary>
        public void Send()
        {
            if (_kind == Kind.Activity)
            {
                _context.StartActivity(_intent);
                return;
            }
            if (_intent.Component == null || !typeof(BroadcastReceiver).IsAssignableFrom(_intent.Component))
            {
                Android.Util.Log.Warn("ActivityManager", "No receiver for broadcast " + _intent);
                return;
            }
            ActivityHost.RunOnMainLoop(() =>
            {
                var receiver = (BroadcastReceiver)Activator.CreateInstance(_intent.Component);
                receiver.OnReceive(Application.Context, _intent);
            });
        }

        public override bool Equals(object obj) =>
            obj is PendingIntent other &&
            other._kind == _kind &&
            other._requestCode == _requestCode &&
            other._intent.Component == _intent.Component &&
            other._intent.Action == _intent.Action &&
            other._intent.Data?.ToString() == _intent.Data?.ToString();

        public override int GetHashCode() => HashCode.Combine(_kind, _requestCode, _intent.Component, _intent.Action);

        public override string ToString() => "PendingIntent{" + _kind.ToString().ToLowerInvariant() + " " + _requestCode + ": " + _intent + "}";
    }
}

namespace Android.Service.Notification
{
    /// <summary>A notification as the shade shows it.</summary>
    public class StatusBarNotification : Java.Lang.Object
    {
        internal StatusBarNotification(int id, Android.App.Notification notification, string packageName)
        {
            Id = id;
            Notification = notification;
            PackageName = packageName;
            PostTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }

        public int Id { get; }

        public Android.App.Notification Notification { get; }

        public string PackageName { get; }

        public long PostTime { get; }
    }
}

namespace Android.Media
{
    /// <summary>The kinds of the device's sounds; a notification plays the Notification sound.</summary>
    public enum RingtoneType
    {
        Ringtone = 1,
        Notification = 2,
        Alarm = 4,
        All = 7
    }
}
