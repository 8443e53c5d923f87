// Stand-in for Mono.Android (the Android host): the application context, its resources and
// storage paths, and RenderScript contexts.
using System;
using System.IO;

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public virtual Res.Resources Resources { get; } = new Res.Resources();
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();
    }
}

namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; set; } = 2.625f;
    }
}

namespace Android.App
{
    public class Application : Android.Content.Context
    {
        /// <summary>The process's application context.</summary>
        public static Android.Content.Context Context { get; } = new Application();
    }
}

namespace Android.OS
{
    public static class Environment
    {
        /// <summary>Shared storage: a folder under the app data folder that the host sets.</summary>
        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(Path.Combine(
            System.Environment.GetEnvironmentVariable("ESSENTIALS_APPDATA") ?? Path.Combine(Path.GetTempPath(), "ralvolix-appdata"), "external"));
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        private readonly string _path;

        public File(string path)
        {
            _path = path;
        }

        public override string ToString() => _path;
    }
}

namespace Android.Renderscripts
{
    /// <summary>A RenderScript context; the image kernels that use it run managed.</summary>
    public class RenderScript : Java.Lang.Object
    {
        private RenderScript()
        {
        }

        public static RenderScript Create(Android.Content.Context ctx) => new RenderScript();
    }
}
