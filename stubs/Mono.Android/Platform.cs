// Stand-in for Mono.Android (the Android host): the application context, its resources and
// storage paths, and RenderScript contexts.
using System;
using System.IO;

namespace Android.Content
{
    public partial class Context : Java.Lang.Object
    {
        public virtual Res.Resources Resources { get; } = new Res.Resources();

        /// <summary>The app's package, as the Android head names it.</summary>
        public virtual string PackageName => System.Environment.GetEnvironmentVariable("ESSENTIALS_APP_PACKAGE") ?? "ralvolix.CalApp";
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();

        /// <summary>
        /// The id of a resource, read from the generated Resource classes of the loaded app
        /// (Resource.Drawable.name for defType "drawable"); 0 when there is none.
        /// </summary>
        public int GetIdentifier(string name, string defType, string defPackage)
        {
            var kind = char.ToUpperInvariant(defType[0]) + defType.Substring(1);
            foreach (var assembly in System.AppDomain.CurrentDomain.GetAssemblies())
            {
                System.Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (System.Reflection.ReflectionTypeLoadException e)
                {
                    types = System.Array.FindAll(e.Types, t => t != null);
                }
                foreach (var type in types)
                {
                    if (type.Name != kind || type.DeclaringType?.Name != "Resource")
                        continue;
                    var field = type.GetField(name, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
                    if (field != null)
                        return System.Convert.ToInt32(field.GetValue(null));
                }
            }
            return 0;
        }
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
