/*
 * Downloads translations for the culture named in the server response and writes them as JSON to
 * AppDataDirectory/Resources.Lang/<culture>.json. It then asks the MvvmCross text provider builder
 * to reload its resources. Failures are logged and swallowed in both methods, so
 * DownloadTranslations never throws to its caller.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Ralvolix.Core.ApiServices.Interfaces;
using Microsoft.Extensions.Logging;
using MvvmCross.Plugin.JsonLocalization;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace Ralvolix.Core.Services
{
    public class LocalisationService : ILocalisationService
    {
        private readonly ILocalisationClient _localisationClient;
        private readonly ILogger<LocalisationService> _logger;
        private readonly IMvxTextProviderBuilder _textProviderBuilder;

        public LocalisationService(ILocalisationClient localisationClient, ILogger<LocalisationService> logger, IMvxTextProviderBuilder textProviderBuilder)
        {
            _localisationClient = localisationClient;
            _logger = logger;
            _textProviderBuilder = textProviderBuilder;
        }

        public async Task DownloadTranslations()
        {
            try
            {
                await DownloadTranslation();
                // This reload runs even after a failed download, because DownloadTranslation
                // handles its own errors and returns normally.
                _textProviderBuilder.LoadResources(string.Empty);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Lang Download Failed");
            }
        }

        private async Task DownloadTranslation()
        {
            try
            {
                var downloadResponse = await _localisationClient.Download();
                if (downloadResponse.IsError)
                {
                    _logger.LogError("Lang Download Failed {@DownloadResponse}", downloadResponse);
                    return;
                }

                // The directory is created on first use. A Culture of "de" writes
                // Resources.Lang/de.json, and WriteAllTextAsync replaces any earlier file for that
                // culture.
                var directoryPath = Path.Join(FileSystem.AppDataDirectory, "Resources.Lang");
                var resourceFilePath = Path.Join(FileSystem.AppDataDirectory, "Resources.Lang", downloadResponse.Culture + ".json");

                if (!Directory.Exists(directoryPath))
                {
                    Directory.CreateDirectory(directoryPath);
                }

                await File.WriteAllTextAsync(resourceFilePath, JsonConvert.SerializeObject(downloadResponse.Localisations));
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Lang Download Failed");
            }
        }
    }
}
