// Stand-in for MvvmCross and MvvmCross.Forms (not served): the tab presentation of a page, a page
// that overrides its presentation for one request, and the requests that the override reads.
using System;
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Presenters.Attributes;
using MvvmCross.ViewModels;

namespace MvvmCross.Forms.Presenters.Attributes
{
    /// <summary>Where a page of a tabbed presentation goes: the tabbed page itself, or one of its tabs.</summary>
    public enum TabbedPosition
    {
        Root,
        Tab
    }

    /// <summary>
    /// The page is a tab of the tabbed page on screen (Position = Tab), titled Title, with the
    /// icon Icon; or it is the tabbed page (Root). The presenter reads Position, Title and Icon.
    /// </summary>
    public class MvxTabbedPagePresentationAttribute : MvxPagePresentationAttribute
    {
        public MvxTabbedPagePresentationAttribute(TabbedPosition position = TabbedPosition.Tab)
        {
            Position = position;
        }

        public TabbedPosition Position { get; set; }

        public string Title { get; set; }

        public string Icon { get; set; }
    }
}

namespace MvvmCross.ViewModels
{
    /// <summary>A request to show the view of a view model type.</summary>
    public class MvxViewModelRequest
    {
        public MvxViewModelRequest()
        {
        }

        public MvxViewModelRequest(Type viewModelType)
        {
            ViewModelType = viewModelType;
        }

        public Type ViewModelType { get; set; }
    }

    /// <summary>A request to show the view of a view model that already exists.</summary>
    public class MvxViewModelInstanceRequest : MvxViewModelRequest
    {
        public MvxViewModelInstanceRequest(IMvxViewModel viewModelInstance)
            : base(viewModelInstance?.GetType())
        {
            ViewModelInstance = viewModelInstance;
        }

        public IMvxViewModel ViewModelInstance { get; set; }
    }
}

namespace MvvmCross.Presenters
{
    /// <summary>
    /// A view that picks its presentation for the request; null keeps the attribute on its class.
    /// </summary>
    public interface IMvxOverridePresentationAttribute
    {
        MvxBasePresentationAttribute PresentationAttribute(MvxViewModelRequest request);
    }
}
