/*
 * Pairs a detected image of platform type T with its homography, typed as object.
 */
namespace DalvoVio.Imaging.Models
{
    public class DetectedImageData<T> where T : class
    {
        public T Image { get; set; }
        public object Homography { get; set; }
    }
}
