/*
 * Turns incoming Firebase push messages into one Android notification that opens the main
 * activity. HandleIntent rebuilds a RemoteMessage from the raw intent's extras and passes it to
 * OnMessageReceived, which takes the title and body from the notification part, if any, and hands
 * them with the data map to SendNotification. SendNotification copies every data entry into the
 * activity intent and falls back to the data's "title" and "body" keys for missing text. It posts
 * with a fixed notification id, so a new message replaces the one shown before.
 */
using System.Collections.Generic;
using System;
using Android.App;
using Android.Content;
using Android.Media;
using Firebase.Messaging;
using AndroidX.Core.App;
using Android.Util;
using Ralvolix.Droid.Constants;
using DalvoVio.Essentials;
using Essentials = Xamarin.Essentials;
using Xamarin.Forms;

namespace Ralvolix.Droid
{
    /// <summary>
    /// The intent filter on the Firebase messaging event sends delivered messages to this service,
    /// and Exported lets the system start it.
    /// </summary>
    [Service(Exported = true), IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class NotificationReception : FirebaseMessagingService
    {
        public override void OnMessageReceived(RemoteMessage message)
        {

            var notification = message.GetNotification();
            var messageBody = notification == null ? string.Empty : notification.Body;
            var title = notification == null ? string.Empty : notification.Title;

            SendNotification(title, messageBody, message.Data);
        }
        public override void HandleIntent(Intent intent)
        {
            try
            {
                // With extras present, each extra is turned into a string data entry and
                // OnMessageReceived is called directly, in place of the base handling that is used
                // only when there are no extras.
                if (intent.Extras != null)
                {
                    var builder = new RemoteMessage.Builder("FirebaseMessagingService");
                    foreach (var key in intent.Extras.KeySet())
                    {
                        builder.AddData(key, intent.Extras.Get(key).ToString());
                    }

                    OnMessageReceived(builder.Build());
                }
                else
                {
                    base.HandleIntent(intent);
                }

            }
            catch (Exception e)
            {
                Log.Debug("Notification Reception", "Failed to Handle intent");
            }
        }
        void SendNotification(string title, string messageBody, IDictionary<string, string> data)
        {
            var intent = new Intent(this, typeof(Views.MainActivity));
            intent.AddFlags(ActivityFlags.ClearTop);

            foreach (var key in data.Keys)
            {
                intent.PutExtra(key, data[key]);
            }

            // Text from the notification part wins, and the data keys are read only when it is
            // empty.
            if (title == string.Empty)
            {
                title = data.ContainsKey("title") ? data["title"] : string.Empty;
            }

            if (messageBody == string.Empty)
            {
                messageBody = data.ContainsKey("body") ? data["body"] : string.Empty;
            }

            if (string.IsNullOrEmpty(title) && string.IsNullOrEmpty(messageBody))
            {
                // Dont show a notification no text or title was provided
                return;
            }
            // The pending intent and the notification use the same request code with
            // UpdateCurrent, so the extras of the latest message replace those of the earlier
            // pending intent.
            var pendingIntent = PendingIntent.GetActivity(this, GeneralAndroidConstants.NotificationId, intent, PendingIntentFlags.Immutable | PendingIntentFlags.UpdateCurrent);
            var notificationBuilder = new NotificationCompat.Builder(this, GeneralAndroidConstants.ChannelId)
                .SetContentTitle(title)
                .SetSmallIcon(Resource.Drawable.ic_notification)
                .SetContentText(messageBody)
                .SetAutoCancel(true)
                .SetContentIntent(pendingIntent);
            var manager = NotificationManagerCompat.From(this);
            manager.Notify(GeneralAndroidConstants.NotificationId, notificationBuilder.Build());
        }
    }
}
