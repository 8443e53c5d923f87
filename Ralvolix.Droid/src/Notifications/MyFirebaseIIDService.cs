/*
 * Exported Firebase messaging service with an instance-id event intent filter. When told of a new
 * token, it ignores the token argument, reads the current token from FirebaseInstanceId, logs it
 * at debug level and passes it to SendRegistrationToServer.
 */
using Android.App;
using Android.Util;
using Firebase.Iid;
using Firebase.Messaging;

namespace Ralvolix.Droid.Notifications
{
    [Service(Exported = true), IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]

    public class MyFirebaseIIDService : FirebaseMessagingService
    {
        const string TAG = "FirebaseIIDService";
        public string GetToken()
        {
            return FirebaseInstanceId.Instance.Token;
        }
        public override void OnNewToken(string s)
        {
            var refreshedToken = FirebaseInstanceId.Instance.Token;
            Log.Debug(TAG, "Refreshed token: " + refreshedToken);
            SendRegistrationToServer(refreshedToken);
        }
        void SendRegistrationToServer(string token)
        {
        }
    }
}
