using System;

namespace JalmeTix.Imaging.Geometry
{
    /// <summary>
    /// Line segment from InitialPoint to EndPoint. Orientation is the direction from the initial
    /// to the end point, in radians in [-pi, pi].
    /// </summary>
    public class FiniteLine2D
    {
        public Point2D InitialPoint { get; set; }
        public Point2D EndPoint { get; set; }

        public FiniteLine2D()
        {
            InitialPoint = new Point2D();
            EndPoint = new Point2D();
        }

        public FiniteLine2D(Point2D initialPoint, Point2D endPoint)
        {
            InitialPoint = initialPoint;
            EndPoint = endPoint;
        }

        /// <summary>Length of the segment.</summary>
        public double Distance => GeometryTools.DistancePoint2Point(InitialPoint, EndPoint);

        public double Orientation => Math.Atan2(EndPoint.Y - InitialPoint.Y, EndPoint.X - InitialPoint.X);

        /// <summary>Angle in radians from the other line's orientation to this one's.</summary>
        public double Angle(FiniteLine2D other)
        {
            return Orientation - other.Orientation;
        }

        /// <summary>
        /// Intersection of the two segments, ends included. When they cross, the rounded crossing
        /// point is written into result and true is returned; parallel segments never cross.
        /// </summary>
        public bool Intersect(FiniteLine2D other, Point2D result)
        {
            double dx1 = EndPoint.X - InitialPoint.X;
            double dy1 = EndPoint.Y - InitialPoint.Y;
            double dx2 = other.EndPoint.X - other.InitialPoint.X;
            double dy2 = other.EndPoint.Y - other.InitialPoint.Y;

            double denom = dx1 * dy2 - dy1 * dx2;
            if (denom == 0)
                return false;

            double ox = other.InitialPoint.X - InitialPoint.X;
            double oy = other.InitialPoint.Y - InitialPoint.Y;
            double t = (ox * dy2 - oy * dx2) / denom;
            double u = (ox * dy1 - oy * dx1) / denom;
            if (t < 0 || t > 1 || u < 0 || u > 1)
                return false;

            result.Set((int)Math.Round(InitialPoint.X + t * dx1), (int)Math.Round(InitialPoint.Y + t * dy1));
            return true;
        }
    }
}
