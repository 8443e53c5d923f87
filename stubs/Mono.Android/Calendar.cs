// Stand-in for Mono.Android (the Android host): the content resolver with the device's calendar
// provider. The calendars and events are kept in calendar.json in the app data folder
// (ESSENTIALS_APPDATA); the device starts with one calendar of its own, "Phone" (id 1, primary,
// owned). Queries take whole tables (no selection); inserts are checked as Android's calendar
// provider checks them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using Android.Database;

namespace Android.Content
{
    public partial class Context
    {
        public virtual ContentResolver ContentResolver => ContentResolver.Device;
    }

    /// <summary>Column values to insert, by column name.</summary>
    public sealed class ContentValues : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public void Put(string key, string value) => Values[key] = value;

        public void Put(string key, int value) => Values[key] = value;

        public void Put(string key, long value) => Values[key] = value;

        public void Put(string key, bool value) => Values[key] = value ? 1 : 0;

        public bool ContainsKey(string key) => Values.ContainsKey(key);

        public override string ToString() => string.Join(" ", Values.Select(v => v.Key + "=" + v.Value));
    }

    public static class ContentUris
    {
        /// <summary>The id at the end of a row's URI (content://com.android.calendar/events/7 is 7).</summary>
        public static long ParseId(Android.Net.Uri contentUri)
        {
            var text = contentUri.ToString();
            // A last segment that isn't a number gives -1 in this stub, while Android's
            // ContentUris.ParseId throws NumberFormatException for it.
            return long.TryParse(text.Substring(text.LastIndexOf('/') + 1), out var id) ? id : -1;
        }
    }

    /// <summary>The device's content providers; here the calendar provider alone.</summary>
    public class ContentResolver : Java.Lang.Object
    {
        internal static readonly ContentResolver Device = new ContentResolver();

        private static readonly object Gate = new object();

        protected ContentResolver()
        {
        }

        public ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            if (selection != null || selectionArgs != null || sortOrder != null)
                throw new NotSupportedException("The calendar provider of this device takes whole tables only");
            var table = Table(uri);
            lock (Gate)
            {
                var rows = Load()[table].AsArray().Select(r => r.AsObject()).ToList();
                // A null projection gives only the columns that some stored row has, in the order
                // they are first met, while Android's provider gives every column of the table.
                var columns = projection ?? rows.SelectMany(r => r.Select(p => p.Key)).Distinct().ToArray();
                return new RowsCursor(columns, rows.Select(r => columns.Select(c => Value(r[c])).ToArray()).ToList());
            }
        }

        /// <summary>Adds the row; returns its URI (the table's URI and the new id).</summary>
        public Android.Net.Uri Insert(Android.Net.Uri url, ContentValues values)
        {
            var table = Table(url);
            // Calendar rows are refused in this stub, while Android's provider also takes calendar
            // inserts from sync adapters.
            if (table != "events")
                throw new NotSupportedException("Only events are inserted on this device: " + url);
            lock (Gate)
            {
                var store = Load();
                CheckEvent(store, values.Values);
                var events = store["events"].AsArray();
                var id = events.Select(e => (long)e["_id"]).DefaultIfEmpty(0).Max() + 1;
                var row = new JsonObject { ["_id"] = id };
                foreach (var value in values.Values)
                    row[value.Key] = value.Value is string text ? JsonValue.Create(text) : JsonValue.Create(Convert.ToInt64(value.Value));
                events.Add(row);
                Save(store);
                var uri = Android.Net.Uri.Parse(CalendarUri(table) + "/" + id);
                Android.Util.Log.Debug("CalendarProvider", "inserted " + uri + ": " + values);
                return uri;
            }
        }

        private static void CheckEvent(JsonObject store, Dictionary<string, object> values)
        {
            values.TryGetValue("calendar_id", out var calendarId);
            if (calendarId == null)
                throw new ArgumentException("calendar_id is required");
            if (!store["calendars"].AsArray().Any(c => (long)c["_id"] == Convert.ToInt64(calendarId)))
                throw new ArgumentException("No calendar with _id " + calendarId);
            if (!values.ContainsKey("dtstart"))
                throw new ArgumentException("DTSTART cannot be empty.");
            if (!values.TryGetValue("eventTimezone", out var zone) || string.IsNullOrEmpty(zone as string))
                throw new ArgumentException("EVENT_TIMEZONE cannot be empty.");
            var recurring = values.TryGetValue("rrule", out var rule) && !string.IsNullOrEmpty(rule as string);
            values.TryGetValue("duration", out var duration);
            values.TryGetValue("dtend", out var end);
            if (recurring && string.IsNullOrEmpty(duration as string))
                throw new ArgumentException("DURATION cannot be empty for a recurring event.");
            if (!recurring && end == null && string.IsNullOrEmpty(duration as string))
                throw new ArgumentException("DTEND and DURATION cannot both be null for an event.");
        }

        private static string CalendarUri(string table) => "content://" + Android.Provider.CalendarContract.Authority + "/" + table;

        private static string Table(Android.Net.Uri uri)
        {
            var text = uri.ToString();
            foreach (var table in new[] { "calendars", "events" })
            {
                if (text == CalendarUri(table))
                    return table;
            }
            throw new NotSupportedException("No content provider for " + text + " on this device");
        }

        private static object Value(JsonNode node)
        {
            if (node is not JsonValue value)
                return null;
            if (value.TryGetValue(out long number))
                return number;
            return value.TryGetValue(out string text) ? text : value.ToString();
        }

        private static string FilePath
        {
            get
            {
                var folder = System.Environment.GetEnvironmentVariable("ESSENTIALS_APPDATA");
                if (string.IsNullOrWhiteSpace(folder))
                    folder = Path.Combine(Path.GetTempPath(), "ralvolix-appdata");
                folder = Path.GetFullPath(folder.Trim());
                Directory.CreateDirectory(folder);
                return Path.Combine(folder, "calendar.json");
            }
        }

        private static JsonObject Load()
        {
            var path = FilePath;
            if (File.Exists(path))
            {
                var text = File.ReadAllText(path);
                if (!string.IsNullOrWhiteSpace(text) && JsonNode.Parse(text) is JsonObject kept)
                    return kept;
            }
            return new JsonObject
            {
                ["calendars"] = new JsonArray(new JsonObject
                {
                    ["_id"] = 1L,
                    ["calendar_displayName"] = "Phone",
                    ["calendar_access_level"] = (long)Android.Provider.CalendarAccess.AccessOwner,
                    ["isPrimary"] = 1L,
                    ["visible"] = 1L
                }),
                ["events"] = new JsonArray()
            };
        }

        private static void Save(JsonObject store)
        {
            var path = FilePath;
            var temporary = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
            File.WriteAllText(temporary, store.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
            File.Move(temporary, path, true);
        }

        private sealed class RowsCursor : Java.Lang.Object, ICursor
        {
            private readonly string[] _columns;
            private readonly List<object[]> _rows;
            private int _position = -1;

            public RowsCursor(string[] columns, List<object[]> rows)
            {
                _columns = columns;
                _rows = rows;
            }

            public int Count => _rows.Count;

            public bool MoveToNext()
            {
                if (_position < _rows.Count)
                    _position++;
                return _position < _rows.Count;
            }

            public int GetColumnIndex(string columnName) => Array.IndexOf(_columns, columnName);

            public long GetLong(int columnIndex) => Convert.ToInt64(Cell(columnIndex) ?? 0L);

            public int GetInt(int columnIndex) => Convert.ToInt32(Cell(columnIndex) ?? 0L);

            public string GetString(int columnIndex) => Cell(columnIndex)?.ToString();

            /// <summary>
            /// Close does nothing in this stub, so the rows can still be read after it, unlike
            /// Android cursors, which can't be read once they are closed.
            /// </summary>
            public void Close()
            {
            }

            private object Cell(int columnIndex)
            {
                // A cursor that isn't on a row throws InvalidOperationException in this stub,
                // where Android throws CursorIndexOutOfBoundsException.
                if (_position < 0 || _position >= _rows.Count)
                    throw new InvalidOperationException("The cursor is not on a row");
                return _rows[_position][columnIndex];
            }
        }
    }
}

namespace Android.Database
{
    public interface ICursor : IDisposable
    {
        int Count { get; }

        bool MoveToNext();

        int GetColumnIndex(string columnName);

        long GetLong(int columnIndex);

        int GetInt(int columnIndex);

        string GetString(int columnIndex);

        void Close();
    }
}

namespace Android.Provider
{
    public enum CalendarAccess
    {
        AccessNone = 0,
        AccessFreebusy = 100,
        AccessRead = 200,
        AccessRespond = 300,
        AccessOverride = 400,
        AccessContributor = 500,
        AccessEditor = 600,
        AccessOwner = 700,
        AccessRoot = 800
    }

    /// <summary>The calendar provider's tables and columns.</summary>
    public static class CalendarContract
    {
        public const string Authority = "com.android.calendar";

        public static class Calendars
        {
            public static Android.Net.Uri ContentUri => Android.Net.Uri.Parse("content://" + Authority + "/calendars");

            public static class InterfaceConsts
            {
                public const string Id = "_id";
                public const string CalendarDisplayName = "calendar_displayName";
                public const string CalendarAccessLevel = "calendar_access_level";
                public const string IsPrimary = "isPrimary";
                public const string Visible = "visible";
            }
        }

        public static class Events
        {
            public static Android.Net.Uri ContentUri => Android.Net.Uri.Parse("content://" + Authority + "/events");

            public static class InterfaceConsts
            {
                public const string CalendarId = "calendar_id";
                public const string Title = "title";
                public const string Description = "description";
                public const string Dtstart = "dtstart";
                public const string Dtend = "dtend";
                public const string Duration = "duration";
                public const string AllDay = "allDay";
                public const string EventTimezone = "eventTimezone";
                public const string Rrule = "rrule";
            }
        }
    }
}
