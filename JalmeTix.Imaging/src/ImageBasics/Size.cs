namespace JalmeTix.Imaging.ImageBasics
{
    /// <summary>
    /// Image size in pixels.
    /// </summary>
    public class Size
    {
        public int Width { get; set; }
        public int Height { get; set; }

        public Size(int width, int height)
        {
            Width = width;
            Height = height;
        }
    }

    /// <summary>
    /// Image size with sub-pixel extent.
    /// </summary>
    public class SizeF
    {
        public float Width { get; set; }
        public float Height { get; set; }
    }
}
