// Stand-in for Mono.Android (the Android host): services and broadcast receivers with the attributes
// that declare them in the manifest, and the alarm manager that sends a pending intent at a time.
// Alarms live in the process (the device's memory); a broadcast that one sends is delivered on the
// main loop (see PendingIntent).
using System;
using System.Collections.Generic;
using System.Threading;
using Android.Content;

namespace Android.App
{
    /// <summary>A service's entry in the manifest.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class ServiceAttribute : Attribute
    {
        public string Name { get; set; }
        public bool Exported { get; set; }
    }

    /// <summary>A broadcast receiver's entry in the manifest.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public string Name { get; set; }
        public string Label { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Exported { get; set; }
    }

    /// <summary>A component without a screen; the host creates it to hand it an intent.</summary>
    public abstract class Service : Context
    {
    }

    public enum AlarmType
    {
        RtcWakeup = 0,
        Rtc = 1,
        ElapsedRealtimeWakeup = 2,
        ElapsedRealtime = 3
    }

    /// <summary>The device's alarms (Context.AlarmService). An alarm set again for an equal pending
    /// intent replaces the earlier one, as on Android.</summary>
    public class AlarmManager : Java.Lang.Object
    {
        private sealed class Alarm
        {
            public PendingIntent Operation;
            public DateTimeOffset When;
            public Timer Timer;
        }

        private readonly List<Alarm> _alarms = new List<Alarm>();

        internal AlarmManager()
        {
        }

        /// <summary>
        /// Sends the operation at the wall-clock time (milliseconds since 1970 UTC); a time in the
        /// past sends it at once.
        /// </summary>
        public virtual void Set(AlarmType type, long triggerAtMillis, PendingIntent operation)
        {
            if (type != AlarmType.RtcWakeup && type != AlarmType.Rtc)
                throw new NotSupportedException("Only wall-clock alarms are kept on this device");
            var alarm = new Alarm { Operation = operation, When = DateTimeOffset.FromUnixTimeMilliseconds(triggerAtMillis) };
            alarm.Timer = new Timer(_ => GoOff(alarm), null, Timeout.Infinite, Timeout.Infinite);
            lock (_alarms)
            {
                RemoveLocked(operation);
                _alarms.Add(alarm);
            }
            Android.Util.Log.Debug("AlarmManager", "set " + operation + " at " + alarm.When.ToString("u"));
            Arm(alarm);
        }

        /// <summary>Removes the alarms whose pending intent equals the operation.</summary>
        public virtual void Cancel(PendingIntent operation)
        {
            lock (_alarms)
                RemoveLocked(operation);
        }

        /// <summary>The host's view: the alarms set, with the time each goes off.</summary>
        public IReadOnlyList<(DateTimeOffset When, PendingIntent Operation)> Scheduled
        {
            get
            {
                lock (_alarms)
                    return _alarms.ConvertAll(a => (a.When, a.Operation));
            }
        }

        private void GoOff(Alarm alarm)
        {
            if (DateTimeOffset.UtcNow < alarm.When)
            {
                Arm(alarm);
                return;
            }
            lock (_alarms)
            {
                if (!_alarms.Remove(alarm))
                    return;
            }
            alarm.Timer.Dispose();
            try
            {
                alarm.Operation.Send();
            }
            catch (Exception e)
            {
                Android.Util.Log.Warn("AlarmManager", "sending " + alarm.Operation + " failed: " + e);
            }
        }

        /// <summary>Waits for the alarm's time; a wait longer than a timer takes goes in steps.</summary>
        private static void Arm(Alarm alarm)
        {
            var delay = (alarm.When - DateTimeOffset.UtcNow).TotalMilliseconds;
            try
            {
                alarm.Timer.Change((long)Math.Clamp(delay, 0, 0xfffffffe), Timeout.Infinite);
            }
            catch (ObjectDisposedException)
            {
                // Cancelled meanwhile.
            }
        }

        private void RemoveLocked(PendingIntent operation)
        {
            for (var i = _alarms.Count - 1; i >= 0; i--)
            {
                if (!_alarms[i].Operation.Equals(operation))
                    continue;
                _alarms[i].Timer.Dispose();
                _alarms.RemoveAt(i);
            }
        }
    }
}

namespace Android.Content
{
    /// <summary>Receives the intents sent to it (here: those of pending intents made with GetBroadcast).</summary>
    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }
}
