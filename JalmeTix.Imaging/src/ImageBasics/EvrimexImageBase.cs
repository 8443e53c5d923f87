namespace JalmeTix.Imaging.ImageBasics
{
    /// <summary>
    /// Platform-independent image handed to the point model fitter; each platform wraps its own
    /// pixel data in a subclass.
    /// </summary>
    public abstract class EvrimexImageBase
    {
        public int Width { get; protected set; }
        public int Height { get; protected set; }
        public ROI Roi { get; protected set; }
    }

    /// <summary>
    /// Edge, distance and luminance filters that each platform implements for its images.
    /// </summary>
    public abstract class ImageFiltersBase
    {
        public abstract void ToEdgeMap(EvrimexImageBase img, int thres_l, int thres_h, int[] edgeMap);

        public abstract void ToEdgeMap(EvrimexImageBase img, int thres_l, int thres_h, int[] edgeMap, float[] gX, float[] gY);

        public abstract void DistanceTransform(EvrimexImageBase img, int thres_l, int thres_h, int[] distMap, float[] gX, float[] gY);

        public abstract void ToLuminanceArray(EvrimexImageBase img, int[] luminanceArray);
    }
}
