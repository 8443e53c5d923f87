/*
 * Adds a CalendarEvent to the device calendar as a new row in Android's calendar provider.
 * AddEventToCalendar first checks calendar-write permission, then asks FindWritableCalendar for a
 * target calendar. It turns the start into UTC milliseconds: all-day events are pinned to midnight
 * UTC of their day, and timed events last one hour in the local zone. It then stores either a
 * fixed end or, when RecurrenceRule yields a rule, that rule with a duration. It reports
 * NoPermissions when the permission or a writable calendar is missing, and Added after the insert.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Provider;
using Microsoft.Extensions.Logging;
using Ralvolix.Core.Enums;
using Ralvolix.Core.Interfaces;
using Ralvolix.Core.Models;
using Xamarin.Essentials;

namespace Ralvolix.Droid.Services
{
    /// <summary>
    /// Writes an event to the phone's calendar through Android's calendar provider: into the primary
    /// calendar that the user may write to (else the first such calendar).
    /// </summary>
    public class SaveEventService : ISaveEventService
    {
        private readonly ILogger<SaveEventService> _logger;

        public SaveEventService(ILogger<SaveEventService> logger)
        {
            _logger = logger;
        }

        public async Task<ECalendar> AddEventToCalendar(CalendarEvent calendarEvent)
        {
            // The status is only checked, never requested, so the user is not prompted here; any
            // status other than Granted stops before the provider is touched.
            if (await Permissions.CheckStatusAsync<Permissions.CalendarWrite>() != PermissionStatus.Granted)
                return ECalendar.NoPermissions;

            var resolver = Application.Context.ContentResolver;
            var calendarId = FindWritableCalendar(resolver);
            if (calendarId == null)
            {
                // Nothing can be written without a calendar that the user may write to; the caller
                // shows nothing for an outcome other than Added.
                _logger.LogWarning("No writable calendar on the device; event {Event} not added", calendarEvent);
                return ECalendar.NoPermissions;
            }

            var values = new ContentValues();
            // Value is set here because the null case returned above.
            values.Put(CalendarContract.Events.InterfaceConsts.CalendarId, calendarId.Value);
            // A null name or description is stored as an empty string.
            values.Put(CalendarContract.Events.InterfaceConsts.Title, calendarEvent.Name ?? string.Empty);
            values.Put(CalendarContract.Events.InterfaceConsts.Description, calendarEvent.Description ?? string.Empty);

            long startMillis;
            TimeSpan length;
            if (calendarEvent.AllDay)
            {
                // An all-day event starts at midnight UTC of its day, in the UTC time zone.
                var day = calendarEvent.Start.Kind == DateTimeKind.Utc ? calendarEvent.Start.ToLocalTime().Date : calendarEvent.Start.Date;
                startMillis = new DateTimeOffset(day, TimeSpan.Zero).ToUnixTimeMilliseconds();
                // This length is used only for a non-recurring event's end; a recurring event gets
                // the matching "P1D" duration below instead.
                length = TimeSpan.FromDays(1);
                values.Put(CalendarContract.Events.InterfaceConsts.EventTimezone, "UTC");
                values.Put(CalendarContract.Events.InterfaceConsts.AllDay, 1);
            }
            else
            {
                // An unspecified start is read as local wall-clock time before it is converted to
                // UTC.
                var start = calendarEvent.Start.Kind == DateTimeKind.Unspecified
                    ? DateTime.SpecifyKind(calendarEvent.Start, DateTimeKind.Local)
                    : calendarEvent.Start;
                // Example: a local start of 14:00 in a UTC+2 zone becomes 12:00 UTC, stored as
                // milliseconds since the Unix epoch.
                startMillis = new DateTimeOffset(start.ToUniversalTime()).ToUnixTimeMilliseconds();
                length = TimeSpan.FromHours(1);
                values.Put(CalendarContract.Events.InterfaceConsts.EventTimezone, TimeZoneInfo.Local.Id);
                values.Put(CalendarContract.Events.InterfaceConsts.AllDay, 0);
            }
            values.Put(CalendarContract.Events.InterfaceConsts.Dtstart, startMillis);

            // RecurrenceRule can throw for an unknown frequency, and then nothing has been
            // inserted.
            var rule = RecurrenceRule(calendarEvent);
            if (rule != null)
            {
                // A recurring event has a duration instead of an end.
                values.Put(CalendarContract.Events.InterfaceConsts.Rrule, rule);
                values.Put(CalendarContract.Events.InterfaceConsts.Duration, calendarEvent.AllDay ? "P1D" : "PT1H");
            }
            else
            {
                // Example: a timed event ends 3,600,000 ms after its start, and an all-day event
                // ends 86,400,000 ms after it.
                values.Put(CalendarContract.Events.InterfaceConsts.Dtend, startMillis + (long)length.TotalMilliseconds);
            }

            var uri = resolver.Insert(CalendarContract.Events.ContentUri, values);
            _logger.LogInformation("Event {Event} added to the calendar as {Uri}", calendarEvent, uri);
            return ECalendar.Added;
        }

        /// <summary>Every Interval days, weeks, months or years; none when the interval is not positive.</summary>
        private static string RecurrenceRule(CalendarEvent calendarEvent)
        {
            // An interval of zero or less gives a single, non-recurring event.
            if (calendarEvent.Interval < 1)
                return null;
            var frequency = calendarEvent.Frequency switch
            {
                EventFrequency.Daily => "DAILY",
                EventFrequency.Weekly => "WEEKLY",
                EventFrequency.Monthly => "MONTHLY",
                EventFrequency.Yearly => "YEARLY",
                _ => throw new ArgumentOutOfRangeException(nameof(calendarEvent), calendarEvent.Frequency, "Unknown frequency")
            };
            // Example: Weekly with Interval 2 gives "FREQ=WEEKLY;INTERVAL=2".
            return "FREQ=" + frequency + ";INTERVAL=" + calendarEvent.Interval;
        }

        /// <summary>
        /// Returns the id of the first primary calendar the user can write to, else the first
        /// writable one in cursor order, else null.
        /// </summary>
        private static long? FindWritableCalendar(ContentResolver resolver)
        {
            // The cursor reads below use the positions in this array: 0 is the id, 1 the access
            // level and 2 the primary flag.
            var projection = new[]
            {
                CalendarContract.Calendars.InterfaceConsts.Id,
                CalendarContract.Calendars.InterfaceConsts.CalendarAccessLevel,
                CalendarContract.Calendars.InterfaceConsts.IsPrimary
            };
            long? first = null;
            // With no selection the query returns every calendar; the using block closes the
            // cursor, also on the early return.
            using (var cursor = resolver.Query(CalendarContract.Calendars.ContentUri, projection, null, null, null))
            {
                // A null cursor skips the loop, so the result is null.
                while (cursor != null && cursor.MoveToNext())
                {
                    // Calendars whose access level is below contributor, such as read-only ones,
                    // cannot take new events.
                    if (cursor.GetInt(1) < (int)CalendarAccess.AccessContributor)
                        continue;
                    var id = cursor.GetLong(0);
                    if (cursor.GetInt(2) == 1)
                        return id;
                    // Only the earliest writable calendar is kept, as the fallback when none is
                    // primary.
                    first ??= id;
                }
            }
            return first;
        }
    }
}
