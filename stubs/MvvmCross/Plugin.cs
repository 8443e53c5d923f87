// Stand-in for MvvmCross (not served): plugins and the manager that loads them.
using System;
using System.Collections.Generic;

namespace MvvmCross.Plugin
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class MvxPluginAttribute : Attribute
    {
    }

    public interface IMvxPlugin
    {
        void Load();
    }

    public interface IMvxPluginManager
    {
        void EnsurePluginLoaded<TPlugin>() where TPlugin : IMvxPlugin;
    }

    public class MvxPluginManager : IMvxPluginManager
    {
        private readonly HashSet<Type> _loaded = new HashSet<Type>();

        /// <summary>Each plugin is made and loaded once; later calls for it do nothing.</summary>
        public void EnsurePluginLoaded<TPlugin>() where TPlugin : IMvxPlugin
        {
            lock (_loaded)
            {
                if (!_loaded.Add(typeof(TPlugin)))
                    return;
            }
            ((IMvxPlugin)Activator.CreateInstance(typeof(TPlugin))).Load();
        }
    }
}
