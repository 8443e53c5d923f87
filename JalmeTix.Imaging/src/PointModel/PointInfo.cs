/*
 * Holds one model point's Point and Normal float arrays, filled by PMFLoader.
 */
namespace JalmeTix.Imaging.PointModel
{
    public class PointInfo
    {
        public float[] Point   { get; set; }
        public float[] Normal  { get; set; }

    }
}
