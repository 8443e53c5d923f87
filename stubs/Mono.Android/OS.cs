// Stand-in for Mono.Android (the Android host): handlers, the device log and runtime errors.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Android.OS
{
    /// <summary>
    /// Runs posted actions after their delay on the loop of the thread that made it (its
    /// synchronization context), or on a pool thread when that thread has none.
    /// </summary>
    public class Handler : Java.Lang.Object
    {
        private readonly List<Timer> _pending = new List<Timer>();
        private readonly SynchronizationContext _looper = SynchronizationContext.Current;

        public bool PostDelayed(Action action, long delayMillis)
        {
            Timer timer = null;
            timer = new Timer(_ =>
            {
                lock (_pending)
                {
                    if (!_pending.Remove(timer))
                        return;
                }
                timer.Dispose();
                if (_looper == null)
                    action();
                else
                    _looper.Post(__ => action(), null);
            });
            lock (_pending)
                _pending.Add(timer);
            timer.Change(delayMillis, Timeout.Infinite);
            return true;
        }

        /// <summary>With a null token every pending action is dropped.</summary>
        public void RemoveCallbacksAndMessages(Java.Lang.Object token)
        {
            lock (_pending)
            {
                foreach (var timer in _pending)
                    timer.Dispose();
                _pending.Clear();
            }
        }
    }
}

namespace Android.Util
{
    /// <summary>The device log: standard error, each line tagged.</summary>
    public static class Log
    {
        public static int Debug(string tag, string msg)
        {
            Console.Error.WriteLine("D/" + tag + ": " + msg);
            return 0;
        }

        public static int Debug(string tag, string format, params object[] args) => Debug(tag, string.Format(format, args));

        public static int Warn(string tag, string msg)
        {
            Console.Error.WriteLine("W/" + tag + ": " + msg);
            return 0;
        }
    }
}

namespace Android.Runtime
{
    public class AndroidRuntimeException : Exception
    {
        public AndroidRuntimeException(string message) : base(message)
        {
        }
    }
}
