using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.FileProviders;

namespace Ralvolix.Core
{
    public static class Setup
    {
        public static ConfigurationBuilder ConfigureCoreProject(this ConfigurationBuilder builder)
        {
#if DEBUG
            var appSettingsFileName = "Configurations.appsettings.debug.json";
            var scanManagerFileName = "Configurations.ScanManager.debug.json";
#else
            var appSettingsFileName = "Configurations.appsettings.release.json";
            var scanManagerFileName = "Configurations.ScanManager.release.json";
#endif
            builder.AddJsonFile(new EmbeddedFileProvider(typeof(Setup).Assembly), appSettingsFileName, false, false);
            builder.AddJsonFile(new EmbeddedFileProvider(typeof(Setup).Assembly), scanManagerFileName, false, false);
            return builder;
        }
    }
}
