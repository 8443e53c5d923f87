// Stand-in for Xamarin.Essentials.Interfaces (not served): IFileSystem and its implementation over Xamarin.Essentials.FileSystem.
namespace Xamarin.Essentials.Interfaces
{
    public interface IFileSystem
    {
        string AppDataDirectory { get; }

        string CacheDirectory { get; }
    }

    public class FileSystemImplementation : IEssentialsImplementation, IFileSystem
    {
        public string AppDataDirectory => FileSystem.AppDataDirectory;

        public string CacheDirectory => FileSystem.CacheDirectory;
    }
}
