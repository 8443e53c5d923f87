using System.Net.Http;

namespace Ralvolix.Droid.Services
{
    /// <summary>
    /// The one primary handler under every typed HttpClient of the app (Setup registers it as the
    /// singleton HttpMessageHandler that ServiceCollectionExtensions hands to the client factory).
    /// On this machine it is the runtime's handler.
    /// </summary>
    public class SoltenorAndroidClientHandler : HttpClientHandler
    {
        /// <summary>
        /// The client factory disposes a client's handler chain when the chain expires; the chain ends
        /// in this shared handler, which the clients built after it still use, so it stays open for
        /// the life of the app.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
        }
    }
}
