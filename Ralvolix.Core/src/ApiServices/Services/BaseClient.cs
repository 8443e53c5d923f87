/*
 * Gives derived API clients a host read from the session's region on each access, or null when the
 * session or region is missing.
 */
using Ralvolix.Core.Interfaces;

namespace Ralvolix.Core.ApiServices.Services
{
    public abstract class BaseClient
    {
        protected string BaseAddress => _sessionService?.Region?.APIHost;
        private readonly ISessionService _sessionService;

        protected BaseClient(ISessionService sessionService)
        {
            _sessionService = sessionService;
        }
    }
}
