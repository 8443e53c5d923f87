// Stand-in for the backend portal server (not to be had): the in-memory state, seeded from the JSON
// file, and the sign-in sessions (bearer access tokens with a lifetime, one-use refresh tokens).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;

namespace Portal
{
    public class Session
    {
        public int UserId { get; set; }
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public DateTime ExpiresAt { get; set; }
    }

    public class PortalState
    {
        internal static readonly JsonSerializerOptions SeedJson = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
            PropertyNameCaseInsensitive = true,
            ReadCommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true,
        };

        private readonly Dictionary<string, Session> _byAccess = new Dictionary<string, Session>();
        private readonly Dictionary<string, Session> _byRefresh = new Dictionary<string, Session>();

        private PortalState(Seed seed)
        {
            Data = seed;
        }

        /// <summary>Take this lock around every read or change of Data.</summary>
        public object Gate { get; } = new object();

        public Seed Data { get; }

        public static PortalState Load(string seedPath)
        {
            var seed = JsonSerializer.Deserialize<Seed>(File.ReadAllText(seedPath), SeedJson);
            return new PortalState(seed ?? new Seed());
        }

        public UserRecord User(int id) => Data.Users.FirstOrDefault(u => u.Id == id);

        public BatchRecord Batch(int id) => Data.Batches.FirstOrDefault(b => b.Id == id);

        /// <summary>Issues a new session; without a refresh token (partner sign-in) it cannot be renewed.</summary>
        public Session Issue(UserRecord user, bool withRefresh)
        {
            var session = new Session
            {
                UserId = user.Id,
                AccessToken = NewToken(),
                RefreshToken = withRefresh ? NewToken() : null,
                ExpiresAt = DateTime.UtcNow.AddSeconds(Data.AccessTokenSeconds),
            };
            _byAccess[session.AccessToken] = session;
            if (session.RefreshToken != null)
            {
                _byRefresh[session.RefreshToken] = session;
            }

            return session;
        }

        /// <summary>The user of a live access token, or null when it is unknown, expired or the user is inactive.</summary>
        public UserRecord UserForAccessToken(string token)
        {
            if (string.IsNullOrEmpty(token) || !_byAccess.TryGetValue(token, out var session) || session.ExpiresAt <= DateTime.UtcNow)
            {
                return null;
            }

            var user = User(session.UserId);
            return user != null && user.IsActive ? user : null;
        }

        /// <summary>
        /// Renews a session: the refresh token must be the one issued with the given access token
        /// (which may have expired). Both old tokens stop working. Null when they do not match.
        /// </summary>
        public Session Refresh(string accessToken, string refreshToken)
        {
            if (string.IsNullOrEmpty(refreshToken) || !_byRefresh.TryGetValue(refreshToken, out var old) || old.AccessToken != accessToken)
            {
                return null;
            }

            var user = User(old.UserId);
            if (user == null || !user.IsActive)
            {
                return null;
            }

            _byRefresh.Remove(old.RefreshToken);
            _byAccess.Remove(old.AccessToken);
            return Issue(user, true);
        }

        private static string NewToken() => Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
    }
}
