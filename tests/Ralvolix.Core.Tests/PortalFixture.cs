using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Portal;
using Xunit;

namespace Ralvolix.Core.Tests
{
    /// <summary>
    /// The portal stand-in on the address that the app's settings name, shared by all tests.
    /// </summary>
    public class PortalFixture : IAsyncLifetime
    {
        public WebApplication Server { get; private set; }

        public PortalState State => Server.Services.GetRequiredService<PortalState>();

        private FileStream _portLock;

        /// <summary>
        /// Another test run on this machine holds the address until it ends, so runs take turns.
        /// </summary>
        public async Task InitializeAsync()
        {
            var lockPath = Path.Combine(Path.GetTempPath(), "ralvolix-portal-5180.lock");
            for (var tries = 0; _portLock == null; tries++)
            {
                try
                {
                    _portLock = new FileStream(lockPath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                }
                catch (IOException) when (tries < 1200)
                {
                    await Task.Delay(500);
                }
            }
            Server = PortalServer.Create("http://127.0.0.1:5180");
            await Server.StartAsync();
        }

        public async Task DisposeAsync()
        {
            await Server.StopAsync();
            _portLock.Dispose();
        }
    }

    [CollectionDefinition("Portal")]
    public class PortalCollection : ICollectionFixture<PortalFixture>
    {
    }
}
