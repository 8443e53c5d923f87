// Stand-in for Mono.Android (the Android host): the AndroidX dialog that the app shows, written
// to the device log.
using System;
using Android.Content;

namespace Android.Content
{
    public class DialogClickEventArgs : EventArgs
    {
    }
}

namespace AndroidX.AppCompat.App
{
    public class AlertDialog : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            private string _title;
            private string _message;

            public Builder(Context context)
            {
            }

            public Builder SetTitle(string title)
            {
                _title = title;
                return this;
            }

            public Builder SetMessage(string message)
            {
                _message = message;
                return this;
            }

            /// <summary>
            /// The text and handler are dropped in this stub, so the dialog gets no button and the
            /// handler is never called, unlike AndroidX.
            /// </summary>
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                return this;
            }

            public AlertDialog Show()
            {
                Android.Util.Log.Warn("AlertDialog", _title + ": " + _message);
                return new AlertDialog();
            }
        }
    }
}
