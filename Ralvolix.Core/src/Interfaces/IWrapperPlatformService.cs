using Ralvolix.Core.Enums;

namespace Ralvolix.Core.Interfaces
{
    /// <summary>
    /// The platform side of returning to the partner app.
    /// </summary>
    public interface IWrapperPlatformService
    {
        void ReturnToWrapper(bool uploaded, EWrapperError wrapperError);
    }
}
