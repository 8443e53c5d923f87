// Stand-in for the backend portal server (not to be had): the bearer-token check in front of the
// authorised endpoints; 401 without a live access token, so the app's refresh-and-resend runs.
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace Portal
{
    internal sealed class BearerFilter : IEndpointFilter
    {
        private const string UserKey = "portal.user";

        public async ValueTask<object> InvokeAsync(EndpointFilterInvocationContext context, EndpointFilterDelegate next)
        {
            var http = context.HttpContext;
            var state = http.RequestServices.GetRequiredService<PortalState>();
            string header = http.Request.Headers.Authorization;
            UserRecord user = null;
            if (header != null && header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            {
                lock (state.Gate)
                {
                    user = state.UserForAccessToken(header.Substring(7).Trim());
                }
            }

            if (user == null)
            {
                http.Response.Headers.WWWAuthenticate = "Bearer";
                return PortalServer.Error(StatusCodes.Status401Unauthorized, "not_authenticated", "A valid bearer access token is required.");
            }

            http.Items[UserKey] = user;
            return await next(context);
        }

        /// <summary>The signed-in user of an authorised request.</summary>
        internal static UserRecord CurrentUser(HttpContext http) => (UserRecord)http.Items[UserKey];
    }
}
