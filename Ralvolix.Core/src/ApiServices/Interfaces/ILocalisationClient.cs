using System.Threading.Tasks;
using Ralvolix.Core.ApiServices.Responses;

namespace Ralvolix.Core.ApiServices.Interfaces
{
    /// <summary>
    /// Downloads the translation set for the server's culture.
    /// </summary>
    public interface ILocalisationClient
    {
        Task<TranslationDownloadResponse> Download();
    }
}
