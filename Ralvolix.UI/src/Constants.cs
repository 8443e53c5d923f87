namespace Ralvolix.UI
{
    /// <summary>
    /// Values shared by the UI: the group under which the platform registers its effects, and
    /// the horizontal travel, in device-independent units, that counts as a swipe.
    /// </summary>
    public static class Constants
    {
        public const string EffectsResolutionGroupName = "Ralvolix";

        public const double MinSwipe = 50d;
    }
}
