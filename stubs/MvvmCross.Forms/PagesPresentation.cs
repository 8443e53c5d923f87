// Stand-in for MvvmCross and MvvmCross.Forms (not served): the attributes that tell the presenter
// how a page is shown.
using System;

namespace MvvmCross.Presenters.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public abstract class MvxBasePresentationAttribute : Attribute
    {
    }
}

namespace MvvmCross.Forms.Presenters.Attributes
{
    using MvvmCross.Presenters.Attributes;

    /// <summary>
    /// A page pushed on a navigation page (WrapInNavigationPage), or put in place of the root;
    /// NoHistory replaces the whole stack with it.
    /// </summary>
    public class MvxPagePresentationAttribute : MvxBasePresentationAttribute
    {
        public bool WrapInNavigationPage { get; set; } = true;

        public bool NoHistory { get; set; }

        public bool Animated { get; set; } = true;
    }

    public class MvxContentPagePresentationAttribute : MvxPagePresentationAttribute
    {
    }
}
