// Stand-in for MvvmCross (not served): the static entry point and the linker attribute.
using System;
using MvvmCross.IoC;

namespace MvvmCross
{
    public static class Mvx
    {
        /// <summary>The provider that MvxIoCProvider.Initialize made last.</summary>
        public static IMvxIoCProvider IoCProvider { get; internal set; }
    }

    /// <summary>Keeps members from the linker; nothing to do off device.</summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers;
        public bool Conditional;
    }
}
