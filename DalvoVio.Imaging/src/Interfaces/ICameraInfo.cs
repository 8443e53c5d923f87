/*
 * Reports a camera's preferred resolution, typed as object so any platform size type fits, and its
 * aspect ratio.
 */
namespace DalvoVio.Imaging.Interfaces
{
    public interface ICameraInfo
    {
        object OptimalResolution { get; }
        double AspectRatio { get; }
    }
}
