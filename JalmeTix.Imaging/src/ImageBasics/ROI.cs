namespace JalmeTix.Imaging.ImageBasics
{
    /// <summary>
    /// Region of interest: top-left corner and extent in pixels.
    /// </summary>
    public class ROI
    {
        public int X { get; set; }
        public int Y { get; set; }
        public int W { get; set; }
        public int H { get; set; }

        public ROI(int x, int y, int w, int h)
        {
            X = x;
            Y = y;
            W = w;
            H = h;
        }
    }
}
