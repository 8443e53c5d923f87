using System.Threading.Tasks;

namespace Ralvolix.Core.Services
{
    /// <summary>
    /// Translations from the portal.
    /// </summary>
    public interface ILocalisationService
    {
        /// <summary>
        /// Saves the portal's translations and reloads the texts. Never throws.
        /// </summary>
        Task DownloadTranslations();
    }
}
