/*
 * Localised labels for where a result came from, each resolved once at type initialisation through
 * the ResultSources binder.
 */
using MvvmCross.Localization;

namespace Ralvolix.Core.Constants
{
    public static class ResultSources
    {
        public static IMvxLanguageBinder TextSource
        {
            get { return new MvxLanguageBinder(string.Empty, "ResultSources"); }
        }

        /// <summary>
        /// This is a fixed literal and is not localised through the binder.
        /// </summary>
        public static readonly string Self = "Unused Error";
        public static readonly string Clinical = TextSource.GetText("Clinical");
        public static readonly string External = TextSource.GetText("External");
    }
}
