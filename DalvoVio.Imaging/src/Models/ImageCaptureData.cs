/*
 * Pairs captured image data of platform type T with its height and width, both of which default to
 * zero.
 */
namespace DalvoVio.Imaging.Models
{
    public class ImageCaptureData<T> where T : class
    {
        public T ImageData { get; set; }
        public int Height { get; set; }
        public int Width { get; set; }
    }
}
