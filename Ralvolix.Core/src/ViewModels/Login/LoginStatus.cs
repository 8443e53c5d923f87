namespace Ralvolix.Core.ViewModels.Login
{
    /// <summary>
    /// State of the sign-in screen. The page names some states differently from the view model;
    /// those names are aliases of the same state.
    /// </summary>
    public enum LoginStatus
    {
        None,
        Processing,
        RegionSelect,
        Failed,
        DeviceNotSupported,
        Success,
        ViewingSupportData,

        Default = None,
        Authenticating = Processing,
        AwaitingRegionSelect = RegionSelect,
        LoginFailed = Failed,
        DeviceNotSupportedError = DeviceNotSupported
    }
}
