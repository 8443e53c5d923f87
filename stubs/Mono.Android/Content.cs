// Stand-in for Mono.Android (the Android host): intents, their extras (bundles) and data URIs, the
// package constants that activities declare, and the context's way to start an activity.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Android.Content
{
    public partial class Context
    {
        /// <summary>The process's application context.</summary>
        public virtual Context ApplicationContext => Android.App.Application.Context;

        /// <summary>Starts the activity; it is created on the main loop once the caller returns.</summary>
        public virtual void StartActivity(Intent intent)
        {
            Android.App.ActivityHost.StartActivity(intent);
        }

        public void StartActivity(Type type)
        {
            StartActivity(new Intent(this, type));
        }
    }

    [Flags]
    public enum ActivityFlags
    {
        NoHistory = 0x40000000,
        SingleTop = 0x20000000,
        NewTask = 0x10000000,
        ClearTop = 0x04000000
    }

    /// <summary>
    /// What to start: an explicit activity class (Component), or an action with categories and a
    /// data URI that the activities' intent filters are matched against; extras travel with it.
    /// </summary>
    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";

        private readonly List<string> _categories = new List<string>();
        private Android.OS.Bundle _extras;

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public Intent(Context packageContext, Type type)
        {
            Component = type;
        }

        public string Action { get; set; }

        public Android.Net.Uri Data { get; set; }

        /// <summary>The activity class asked for, or null for an implicit intent.</summary>
        public Type Component { get; set; }

        /// <summary>The package of an activity named by class name (SetClassName), e.g. another app's.</summary>
        public string Package { get; private set; }

        /// <summary>The Java class name of the activity asked for (its manifest name), or null.</summary>
        public string ClassName { get; private set; }

        public ActivityFlags Flags { get; set; }

        public ICollection<string> Categories => _categories;

        /// <summary>A copy of the extras, or null when none were put.</summary>
        public virtual Android.OS.Bundle Extras => _extras == null ? null : new Android.OS.Bundle(_extras);

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent SetClassName(string packageName, string className)
        {
            Package = packageName;
            ClassName = className;
            return this;
        }

        public Intent AddCategory(string category)
        {
            if (!_categories.Contains(category))
                _categories.Add(category);
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            (_extras ??= new Android.OS.Bundle()).PutString(name, value);
            return this;
        }

        public Intent PutExtras(Android.OS.Bundle extras)
        {
            foreach (var key in extras.KeySet())
                (_extras ??= new Android.OS.Bundle()).Put(key, extras.Get(key));
            return this;
        }

        public override string ToString()
        {
            var parts = new List<string>();
            if (Action != null)
                parts.Add("act=" + Action);
            if (_categories.Count > 0)
                parts.Add("cat=[" + string.Join(",", _categories) + "]");
            if (Data != null)
                parts.Add("dat=" + Data);
            if (Component != null)
                parts.Add("cmp=" + Component.FullName);
            else if (ClassName != null)
                parts.Add("cmp=" + Package + "/" + ClassName);
            if (_extras != null)
                parts.Add("(has extras)");
            return "Intent { " + string.Join(" ", parts) + " }";
        }
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1
    }

    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleTask = 2,
        SingleInstance = 3
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }
}

namespace Android.OS
{
    /// <summary>A map of keys to values, as intents carry their extras.</summary>
    public class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, object> _values;

        public Bundle()
        {
            _values = new Dictionary<string, object>();
        }

        public Bundle(Bundle source)
        {
            _values = new Dictionary<string, object>(source._values);
        }

        public ICollection<string> KeySet() => _values.Keys.ToList();

        public bool ContainsKey(string key) => _values.ContainsKey(key);

        /// <summary>The value under the key, or null.</summary>
        public object Get(string key) => _values.TryGetValue(key, out var value) ? value : null;

        public string GetString(string key) => Get(key) as string;

        public void PutString(string key, string value)
        {
            _values[key] = value;
        }

        internal void Put(string key, object value)
        {
            _values[key] = value;
        }
    }
}

namespace Android.Net
{
    /// <summary>A URI such as a deep link (wrapper://login?testType=...).</summary>
    public class Uri : Java.Lang.Object
    {
        private readonly string _text;
        private readonly System.Uri _uri;

        private Uri(string text)
        {
            _text = text;
            System.Uri.TryCreate(text, UriKind.Absolute, out _uri);
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public string Scheme => _uri?.Scheme;

        public string Host => _uri?.Host;

        public string Path => _uri?.AbsolutePath;

        /// <summary>The first decoded value of the query parameter, or null when it is absent.</summary>
        public string GetQueryParameter(string key)
        {
            var query = _uri?.Query;
            if (string.IsNullOrEmpty(query))
                return null;
            foreach (var pair in query.TrimStart('?').Split('&'))
            {
                var at = pair.IndexOf('=');
                var name = System.Uri.UnescapeDataString((at < 0 ? pair : pair.Substring(0, at)).Replace('+', ' '));
                if (name == key)
                    return at < 0 ? string.Empty : System.Uri.UnescapeDataString(pair.Substring(at + 1).Replace('+', ' '));
            }
            return null;
        }

        public override string ToString() => _text;
    }
}

namespace Android.Runtime
{
    /// <summary>Marks an int parameter that Java declares as an enum.</summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }
}
