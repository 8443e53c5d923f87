/*
 * Android side of local notifications. ScheduleNotification takes the next id under a lock, stores
 * it, and sets a wake-up alarm whose intent carries the title, message and id.
 * NotificationAlarmReceiver reads those extras back and posts the notification under the same id.
 * CancelAllNotifications empties the stored ids before it cancels the alarm for each of them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Android.App;
using Android.Content;
using AndroidX.Core.App;
using Microsoft.Extensions.Logging;
using Ralvolix.Core.Interfaces;
using Ralvolix.Droid.Constants;
using Ralvolix.Droid.Views;
using Xamarin.Essentials.Interfaces;

namespace Ralvolix.Droid.Services
{
    /// <summary>
    /// Local notifications at a time. Each is an alarm (AlarmManager) whose broadcast,
    /// NotificationAlarmReceiver, posts the notification to the app's channel
    /// (GeneralAndroidConstants.ChannelId, created by MainActivity). The ids of the alarms set are kept
    /// in the preferences, so that they can be cancelled after the app was restarted.
    /// </summary>
    public class NotificationService : INotificationService
    {
        /// <summary>
        /// Extra keys that the scheduler writes and the receiver reads; both sides must agree on
        /// them.
        /// </summary>
        internal const string TitleExtra = "title";
        internal const string MessageExtra = "message";
        internal const string IdExtra = "id";

        /// <summary>
        /// Scheduled ids are stored as one comma-separated string, such as "7,8,9".
        /// </summary>
        private const string ScheduledKey = "scheduled_notification_ids";

        private readonly ILogger<NotificationService> _logger;
        private readonly IPreferences _preferences;
        /// <summary>
        /// Guards the read, change and save of the stored ids, so two calls at once can't take the
        /// same id.
        /// </summary>
        private readonly object _gate = new object();

        public NotificationService(ILogger<NotificationService> logger, IPreferences preferences)
        {
            _logger = logger;
            _preferences = preferences;
        }

        public void ScheduleNotification(string title, string message, DateTime notifyTime)
        {
            var context = Application.Context;
            int id;
            lock (_gate)
            {
                var scheduled = Scheduled();
                // Ids follow the push notification's id, so that neither replaces the other.
                id = scheduled.Count == 0 ? GeneralAndroidConstants.NotificationId + 1 : scheduled.Max() + 1;
                // An id stays stored after its alarm has gone off, so ids keep rising until
                // CancelAllNotifications empties the list; stored "7,8" gives 9 next.
                scheduled.Add(id);
                Save(scheduled);
            }

            var intent = AlarmIntent(context);
            intent.PutExtra(TitleExtra, title);
            intent.PutExtra(MessageExtra, message);
            intent.PutExtra(IdExtra, id.ToString(CultureInfo.InvariantCulture));
            // The id is the request code, so each notification has its own pending intent;
            // CancelCurrent drops any earlier one with that code.
            var pendingIntent = PendingIntent.GetBroadcast(context, id, intent, PendingIntentFlags.CancelCurrent | PendingIntentFlags.Immutable);

            // The time is UTC unless the caller said it is local.
            var utc = notifyTime.Kind == DateTimeKind.Local ? notifyTime.ToUniversalTime() : DateTime.SpecifyKind(notifyTime, DateTimeKind.Utc);
            var alarmManager = (AlarmManager)context.GetSystemService(Context.AlarmService);
            // RtcWakeup goes by wall-clock time and wakes the device; Set lets the system delay
            // the alarm a little.
            alarmManager.Set(AlarmType.RtcWakeup, new DateTimeOffset(utc).ToUnixTimeMilliseconds(), pendingIntent);
            _logger.LogInformation("Notification {Id} \"{Title}\" scheduled for {Time:u}", id, title, utc);
        }

        /// <summary>Cancels the alarms not yet gone off and removes the app's notifications from the shade.</summary>
        public void CancelAllNotifications()
        {
            var context = Application.Context;
            List<int> scheduled;
            lock (_gate)
            {
                scheduled = Scheduled();
                // After this, the next scheduled id starts again at NotificationId + 1.
                Save(new List<int>());
            }

            var alarmManager = (AlarmManager)context.GetSystemService(Context.AlarmService);
            foreach (var id in scheduled)
            {
                // Cancel matches by request code and receiver target, not by extras, so a bare
                // intent finds the alarm that was set.
                var pendingIntent = PendingIntent.GetBroadcast(context, id, AlarmIntent(context), PendingIntentFlags.Immutable);
                alarmManager.Cancel(pendingIntent);
            }
            // Removes every notification the app has posted, not only the scheduled ones.
            NotificationManagerCompat.From(context).CancelAll();
            _logger.LogInformation("Notifications cancelled ({Count} scheduled)", scheduled.Count);
        }

        private static Intent AlarmIntent(Context context) => new Intent(context, typeof(NotificationAlarmReceiver));

        /// <summary>
        /// A missing key gives an empty list; a part that isn't an integer makes int.Parse throw.
        /// </summary>
        private List<int> Scheduled() =>
            (_preferences.Get(ScheduledKey, string.Empty) ?? string.Empty)
                .Split(',', StringSplitOptions.RemoveEmptyEntries)
                .Select(s => int.Parse(s, CultureInfo.InvariantCulture))
                .ToList();

        private void Save(List<int> scheduled)
        {
            _preferences.Set(ScheduledKey, string.Join(",", scheduled.Select(i => i.ToString(CultureInfo.InvariantCulture))));
        }
    }

    /// <summary>The alarm of a scheduled notification going off: posts it; a tap opens the app.</summary>
    [BroadcastReceiver(Enabled = true, Exported = false, Name = "ralvolix.droid.services.NotificationAlarmReceiver")]
    public class NotificationAlarmReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            var extras = intent.Extras;
            var title = extras?.GetString(NotificationService.TitleExtra);
            var message = extras?.GetString(NotificationService.MessageExtra);
            // Without a readable id, the post uses NotificationId and so replaces any notification
            // shown under that id.
            if (!int.TryParse(extras?.GetString(NotificationService.IdExtra), NumberStyles.Integer, CultureInfo.InvariantCulture, out var id))
                id = GeneralAndroidConstants.NotificationId;

            var launch = new Intent(context, typeof(MainActivity));
            // A running MainActivity is brought to the front rather than started again.
            launch.AddFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop);
            var contentIntent = PendingIntent.GetActivity(context, id, launch, PendingIntentFlags.Immutable);

            // Auto-cancel removes the notification from the shade once it is tapped.
            var notification = new NotificationCompat.Builder(context, GeneralAndroidConstants.ChannelId)
                .SetContentTitle(title)
                .SetSmallIcon(Resource.Drawable.ic_notification)
                .SetContentText(message)
                .SetAutoCancel(true)
                .SetContentIntent(contentIntent)
                .Build();
            NotificationManagerCompat.From(context).Notify(id, notification);
        }
    }
}
