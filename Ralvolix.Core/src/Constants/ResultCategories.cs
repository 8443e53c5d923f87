/*
 * Localised result category labels. Each is resolved once, when the type initialises, through a
 * language binder scoped to the ResultCategories text set.
 */
using MvvmCross.Localization;

namespace Ralvolix.Core.Constants
{
    public static class ResultCategories
    {
        public static IMvxLanguageBinder TextSource
        {
            get { return new MvxLanguageBinder(string.Empty, "ResultCategories"); }
        }

        public static readonly string Normal = TextSource.GetText("Normal");
        public static readonly string Moderate = TextSource.GetText("Moderate");
        public static readonly string High = TextSource.GetText("High");
        /// <summary>
        /// Unlike its neighbours, this value is a fixed literal and is not looked up through the
        /// binder, so it never changes with language.
        /// </summary>
        public static readonly string Unset = "Unset Error";
        public static readonly string TestDone = TextSource.GetText("TestDone");
        public static readonly string Invalid = TextSource.GetText("Invalid");
    }
}
