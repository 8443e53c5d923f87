/*
 * Localisation settings: the base namespace, the default culture code and the folder that holds
 * language resources.
 */
namespace Ralvolix.Core.Constants
{
    public class LocalisationConstants
    {
        public const string GeneralNamespace = "Ralvolix.Core";
        public const string DefaultCulture = "en";
        public const string RootFolderForResources = "Resources.Lang";
    }
}
