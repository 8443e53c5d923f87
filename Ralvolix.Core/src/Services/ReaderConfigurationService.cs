/*
 * Caches reader configurations downloaded from the server in readerConfig.json under the app data
 * directory, and answers lookups by reader id from that file. A sync with no internet, or one that
 * gets an error response, returns quietly and leaves any previous file in place. Each lookup reads
 * and parses the whole file again and returns null when no file has been written yet.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Ralvolix.Core.ApiServices.Interfaces;
using Ralvolix.Core.Models;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;

namespace Ralvolix.Core.Services
{
    public class ReaderConfigurationService : IReaderConfigurationService
    {
        private readonly IReaderConfigurationClient _client;
        private readonly IFileSystem _fileSystem;
        private readonly IConnectivity _connectivity;
        private readonly string _readerConfigPath;

        public ReaderConfigurationService(IReaderConfigurationClient client, IFileSystem fileSystem, IConnectivity connectivity)
        {
            _client = client;
            _fileSystem = fileSystem;
            _connectivity = connectivity;
            _readerConfigPath = Path.Join(_fileSystem.AppDataDirectory, "readerConfig.json");
        }

        public async Task SyncReaderConfigurations()
        {
            if (_connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                return;
            }

            var response = await _client.DownloadReaderConfigurations();
            if (response.IsError)
            {
                return;
            }

            // The downloaded collection is serialized as-is. GetReaderConfiguration reads the file
            // back as ReaderConfigurationJsonModel, so the two shapes have to agree.
            await File.WriteAllTextAsync(_readerConfigPath, JsonConvert.SerializeObject(response.ReaderConfigurations));
        }

        public async Task<ReaderConfiguration> GetReaderConfiguration(string readerId)
        {
            if (!File.Exists(_readerConfigPath))
            {
                return null;
            }

            var configurationsJson = await File.ReadAllTextAsync(_readerConfigPath);
            var configurationsModel = JsonConvert.DeserializeObject<ReaderConfigurationJsonModel>(configurationsJson);
            // Returns null when no entry has this reader id. If two entries share the id,
            // SingleOrDefault throws InvalidOperationException.
            return configurationsModel.Configurations.SingleOrDefault(x => x.ReaderId == readerId);
        }
    }
}
