using System.Threading.Tasks;
using Ralvolix.Core.Enums;

namespace Ralvolix.Core.Interfaces
{
    /// <summary>
    /// Sign-in handed over by a partner app, and the return to that app.
    /// </summary>
    public interface IWrapperHelperService
    {
        /// <summary>
        /// Ends the session and hands control back to the partner app with the outcome.
        /// </summary>
        void ReturnToWrapper(bool uploaded, EWrapperError wrapperError);

        /// <summary>
        /// Signs in with the partner's token, then opens startup or returns to the partner app.
        /// </summary>
        Task SyncroniseWrapperEntry();
    }
}
