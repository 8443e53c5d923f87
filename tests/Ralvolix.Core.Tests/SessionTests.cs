/*
 * Checks sign-in against the portal fixture. A successful sign-in stores a session that a new
 * session service reads back, a wrong password is refused with the portal's own message, and an
 * expired access token is refreshed before a call goes through. The fixture is injected so a test
 * can shorten the token lifetime that the portal hands out.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Ralvolix.Core.ApiServices.Interfaces;
using MvvmCross;
using Ralvolix.Core.Interfaces;
using Ralvolix.Core.Services;
using Ralvolix.Core.ViewModels.Login;
using Ralvolix.Core.ViewModels.Startup;
using Xunit;

namespace Ralvolix.Core.Tests
{
    [Collection("Portal")]
    public class SessionTests
    {
        private readonly PortalFixture _portal;

        public SessionTests(PortalFixture portal)
        {
            _portal = portal;
        }

        [Fact]
        public async Task SignInStartsASessionThatTheNextStartKeeps()
        {
            var app = CoreHarness.Start();

            var login = await app.SignIn("alice", "alice-pass-1");

            Assert.Equal(LoginStatus.Success, login.Status);
            Assert.IsType<StartupViewModel>(app.Presenter.Shown.Last());

            // The session of the next start reads what this one stored.
            var session = Mvx.IoCProvider.IoCConstruct<SessionService>();
            await session.Init();
            Assert.True(session.LoggedIn);
            Assert.Equal("alice", session.Username);
            Assert.StartsWith("http://127.0.0.1:5180", session.Region.APIHost);
        }

        [Fact]
        public async Task WrongPasswordIsRefusedWithThePortalsMessage()
        {
            var app = CoreHarness.Start();

            var login = await app.SignIn("alice", "not-her-password");

            Assert.Equal(LoginStatus.Failed, login.Status);
            Assert.Equal("The username or password is incorrect.", login.ErrorMessage);
            Assert.False(app.Resolve<ISessionService>().LoggedIn);
        }

        [Fact]
        public async Task AnExpiredTokenIsRefreshedOnceAndTheCallRepeated()
        {
            var app = CoreHarness.Start();
            // The portal serves requests on its own threads, so its data is changed under its Gate
            // lock. A 1-second lifetime makes the token issued at sign-in expire before the call
            // below.
            lock (_portal.State.Gate)
                _portal.State.Data.AccessTokenSeconds = 1;
            try
            {
                await app.SignIn("alice", "alice-pass-1");
            }
            finally
            {
                // Restored in finally so that later tests get tokens with the 3600-second lifetime
                // again.
                lock (_portal.State.Gate)
                    _portal.State.Data.AccessTokenSeconds = 3600;
            }
            var session = app.Resolve<ISessionService>();
            var firstToken = session.AccessToken;
            // The 1.2-second wait outlasts the 1-second token lifetime.
            await Task.Delay(1200);

            var user = await app.Resolve<IUserClient>().GetCurrentUserData();

            Assert.False(user.IsError);
            Assert.Equal("alice", user.User.Username);
            // The call succeeded and the session now holds a different token, so a new one was
            // obtained and the call went through with it.
            Assert.NotEqual(firstToken, session.AccessToken);
        }
    }
}
