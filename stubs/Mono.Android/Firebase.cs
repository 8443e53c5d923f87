// Stand-in for Mono.Android (the Android host): Firebase Cloud Messaging on the device. The
// registration token is made once per install and kept in the app data folder (ESSENTIALS_APPDATA);
// the host hands a push message to the app's messaging service as Android does, with an intent:
// action com.google.android.c2dm.intent.RECEIVE and the message as extras (the notification's
// title and body under gcm.notification.title and gcm.notification.body, data under its own keys),
// or action com.google.firebase.messaging.NEW_TOKEN with the new token under "token".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Android.App;
using Android.Content;
using Android.OS;

namespace Firebase.Messaging
{
    public abstract class FirebaseMessagingService : Service
    {
        public const string ActionReceive = "com.google.android.c2dm.intent.RECEIVE";
        public const string ActionNewToken = "com.google.firebase.messaging.NEW_TOKEN";

        public virtual void OnMessageReceived(RemoteMessage message)
        {
        }

        public virtual void OnNewToken(string token)
        {
        }

        /// <summary>What the service does with an intent that the system hands it.</summary>
        public virtual void HandleIntent(Intent intent)
        {
            if (intent.Action == ActionNewToken)
            {
                OnNewToken(intent.Extras?.GetString("token"));
                return;
            }
            if (intent.Action != ActionReceive && intent.Action != null)
            {
                Android.Util.Log.Debug("FirebaseMessaging", "Unknown intent action: " + intent.Action);
                return;
            }
            OnMessageReceived(new RemoteMessage(intent.Extras ?? new Bundle()));
        }
    }

    /// <summary>A push message: its data, and its notification part when it has one.</summary>
    public class RemoteMessage : Java.Lang.Object
    {
        private static readonly string[] ReservedKeys = { "from", "message_type", "collapse_key" };

        private readonly Bundle _bundle;

        public RemoteMessage(Bundle bundle)
        {
            _bundle = bundle;
        }

        /// <summary>The message's data: the keys that are not Firebase's own (google.*, gcm.*, from ...).</summary>
        public IDictionary<string, string> Data
        {
            get
            {
                var data = new Dictionary<string, string>();
                foreach (var key in _bundle.KeySet())
                {
                    if (key.StartsWith("google.", StringComparison.Ordinal) || key.StartsWith("gcm.", StringComparison.Ordinal) || ReservedKeys.Contains(key))
                        continue;
                    if (_bundle.Get(key) is string value)
                        data[key] = value;
                }
                return data;
            }
        }

        /// <summary>The notification part (title and body), or null for a data-only message.</summary>
        public Notification GetNotification()
        {
            var title = Param("title");
            var body = Param("body");
            return title == null && body == null ? null : new Notification(title, body);
        }

        private string Param(string name) =>
            _bundle.GetString("gcm.notification." + name) ?? _bundle.GetString("gcm.n." + name);

        public class Notification : Java.Lang.Object
        {
            internal Notification(string title, string body)
            {
                Title = title;
                Body = body;
            }

            public string Title { get; }

            public string Body { get; }
        }

        public class Builder : Java.Lang.Object
        {
            private readonly Bundle _bundle = new Bundle();

            public Builder(string to)
            {
                _bundle.PutString("google.to", to);
            }

            public Builder AddData(string key, string value)
            {
                _bundle.PutString(key, value);
                return this;
            }

            public RemoteMessage Build() => new RemoteMessage(new Bundle(_bundle));
        }
    }
}

namespace Firebase.Iid
{
    /// <summary>The app's Firebase installation and its registration token.</summary>
    public class FirebaseInstanceId : Java.Lang.Object
    {
        private static readonly object Gate = new object();

        private FirebaseInstanceId()
        {
        }

        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();

        /// <summary>The registration token, made at the first call of the install and kept since.</summary>
        public string Token
        {
            get
            {
                var folder = System.Environment.GetEnvironmentVariable("ESSENTIALS_APPDATA");
                if (string.IsNullOrWhiteSpace(folder))
                    folder = Path.Combine(Path.GetTempPath(), "ralvolix-appdata");
                var path = Path.Combine(Path.GetFullPath(folder.Trim()), "firebase-iid-token");
                lock (Gate)
                {
                    if (File.Exists(path))
                    {
                        var kept = File.ReadAllText(path).Trim();
                        if (kept.Length > 0)
                            return kept;
                    }
                    // As FCM's tokens look: the installation id, ':', then the registration.
                    var token = Random(11) + ":APA91b" + Random(134);
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.WriteAllText(path, token);
                    return token;
                }
            }
        }

        private static string Random(int length)
        {
            const string alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789-_";
            var chars = new char[length];
            for (var i = 0; i < length; i++)
                chars[i] = alphabet[RandomNumberGenerator.GetInt32(alphabet.Length)];
            return new string(chars);
        }
    }
}
