// Stand-in for Xamarin.Forms.Platform.Android (the Forms renderer host): ExportRenderer, the
// renderer registry that it fills, and Platform's renderer functions. The renderer of an element
// is the one exported for its type (or its nearest base type) by any loaded assembly; an element
// with none gets a default renderer that shows nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    /// <summary>[assembly: ExportRenderer(typeof(FormsView), typeof(ItsRenderer))]</summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
            Handler = handler;
            Target = target;
        }

        public ExportRendererAttribute(Type handler, Type target, Type[] supportedVisuals) : base(handler, target, supportedVisuals)
        {
            Handler = handler;
            Target = target;
            SupportedVisuals = supportedVisuals;
        }

        internal Type Handler { get; }

        internal Type Target { get; }

        internal Type[] SupportedVisuals { get; }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>An Android view that shows a Forms element.</summary>
    public interface IVisualElementRenderer : IRegisterable, IDisposable
    {
        VisualElement Element { get; }

        global::Android.Views.View View { get; }

        void SetElement(VisualElement element);
    }

    public static class Platform
    {
        public static readonly BindableProperty RendererProperty =
            BindableProperty.CreateAttached("Renderer", typeof(IVisualElementRenderer), typeof(Platform), null);

        /// <summary>The renderer exported for the element's type, made with the context and given the element.</summary>
        public static IVisualElementRenderer CreateRendererWithContext(VisualElement element, Context context)
        {
            var type = ExportedRendererType(element);
            var renderer = type == null ? new DefaultRenderer(context) : (IVisualElementRenderer)Activator.CreateInstance(type, context);
            renderer.SetElement(element);
            return renderer;
        }

        public static IVisualElementRenderer GetRenderer(VisualElement element) =>
            (IVisualElementRenderer)element.GetValue(RendererProperty);

        public static void SetRenderer(VisualElement element, IVisualElementRenderer value)
        {
            element.SetValue(RendererProperty, value);
        }

        /// <summary>True when a loaded assembly exports a renderer for the element's type or a base type of it.</summary>
        public static bool HasExportedRenderer(VisualElement element) => ExportedRendererType(element) != null;

        /// <summary>Forms' own views name placeholder renderers (RenderWith); only Android renderers count.</summary>
        private static Type ExportedRendererType(VisualElement element)
        {
            RendererRegistry.ScanLoadedAssemblies();
            var type = Registrar.Registered.GetHandlerTypeForObject(element);
            return type != null && typeof(IVisualElementRenderer).IsAssignableFrom(type) ? type : null;
        }

        /// <summary>What an element without an exported renderer gets: an empty view.</summary>
        private sealed class DefaultRenderer : global::Android.Views.ViewGroup, IVisualElementRenderer
        {
            public DefaultRenderer(Context context) : base(context)
            {
            }

            public VisualElement Element { get; private set; }

            public global::Android.Views.View View => this;

            public void SetElement(VisualElement element)
            {
                Element = element;
            }
        }
    }

    /// <summary>
    /// Registers the ExportRenderer attributes of every loaded assembly once, including assemblies
    /// that load after Forms.Init (a plugin's renderers load with the plugin).
    /// </summary>
    internal static class RendererRegistry
    {
        private static readonly HashSet<Assembly> Scanned = new HashSet<Assembly>();
        private static bool _watching;

        public static void ScanLoadedAssemblies()
        {
            lock (Scanned)
            {
                if (!_watching)
                {
                    _watching = true;
                    AppDomain.CurrentDomain.AssemblyLoad += (_, e) => Scan(e.LoadedAssembly);
                }
            }
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                Scan(assembly);
        }

        private static void Scan(Assembly assembly)
        {
            if (assembly.IsDynamic)
                return;
            lock (Scanned)
            {
                if (!Scanned.Add(assembly))
                    return;
            }
            ExportRendererAttribute[] exports;
            try
            {
                exports = assembly.GetCustomAttributes<ExportRendererAttribute>().ToArray();
            }
            catch (Exception e) when (e is System.IO.FileNotFoundException || e is TypeLoadException)
            {
                return;
            }
            foreach (var export in exports)
            {
                if (export.SupportedVisuals != null)
                    Registrar.Registered.Register(export.Handler, export.Target, export.SupportedVisuals, export.Priority);
                else
                    Registrar.Registered.Register(export.Handler, export.Target);
            }
        }
    }
}
