namespace JalmeTix.Imaging.Geometry
{
    public static class GeometryStructures
    {
        /// <summary>
        /// A point with its distance to some reference, for sorting.
        /// </summary>
        public class PairDistancePoint
        {
            public double Distance { get; set; }
            public Point2D Point { get; set; }

            public PairDistancePoint(double distance, Point2D point)
            {
                Distance = distance;
                Point = point;
            }
        }
    }
}
