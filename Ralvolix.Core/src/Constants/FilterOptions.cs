/*
 * Localised filter option labels. Each label is looked up once, during type initialisation,
 * through an MvvmCross language binder scoped to the FilterOptions text set.
 */
using MvvmCross.Localization;

namespace Ralvolix.Core.Constants
{
    public class FilterOptions
    {
        /// <summary>
        /// A new binder is built on every access. The static fields below read it only while the
        /// type initialises.
        /// </summary>
        public static IMvxLanguageBinder TextSource
        {
            get { return new MvxLanguageBinder(string.Empty, "FilterOptions"); }
        }

        public static readonly string Calprotectin = TextSource.GetText("Calprotectin");
        public static readonly string OtherTests = TextSource.GetText("OtherTests");

        /// <summary>
        /// Built from the two fields above, so they must stay declared before it, because static
        /// initialisers run in textual order.
        /// </summary>
        public static readonly string[] FilterOptionsArray = { Calprotectin, OtherTests };
    }
}
