namespace Ralvolix.Core.Interfaces
{
    /// <summary>
    /// Short vibrations for key presses and outcomes.
    /// </summary>
    public interface IHapticFeedback
    {
        void Click();

        void Success();

        void Error();
    }
}
