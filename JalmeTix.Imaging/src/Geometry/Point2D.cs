/*
 * Mutable integer 2D point with value comparison through == and !=, and a half-open bounds test
 * against an image Size.
 */
using JalmeTix.Imaging.ImageBasics;

namespace JalmeTix.Imaging.Geometry
{
    public class Point2D
    {
        public int X { get; set; }
        public int Y { get; set; }

        public Point2D()
        {
            X = 0;
            Y = 0;
        }

        public Point2D(int x, int y)
        {
            X = x;
            Y = y;
        }

        public void Set(int x, int y)
        {
            X = x;
            Y = y;
        }

        public override string ToString()
        {
            return "Point2D[" + X + "," + Y + "]";
        }

        /// <summary>
        /// A null operand equals only another null.
        /// </summary>
        public static bool operator ==(Point2D inputP1, Point2D inputP2)
        {
            if (inputP1 is null || inputP2 is null)
                return inputP1 is null && inputP2 is null;

            // Coordinates compare exactly, and != below is the exact negation of this operator.
            if (inputP1.X != inputP2.X || inputP1.Y != inputP2.Y)
            {
                return false;
            }

            return true;
        }

        public static bool operator !=(Point2D inputP1, Point2D inputP2)
        {
            if (inputP1 is null || inputP2 is null)
                return !(inputP1 is null && inputP2 is null);

            if (inputP1.X == inputP2.X && inputP1.Y == inputP2.Y)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Equals and GetHashCode use object's reference identity. Two separate instances with
        /// equal X and Y are == but not Equals, and hash-based collections treat them as distinct.
        /// </summary>
        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public bool IsPointInImage(Size inputSize)
        {
            // Bounds are half-open: for width 640, X from 0 to 639 passes and 640 fails.
            return (X >= 0) && (X < inputSize.Width) && (Y >= 0) && (Y < inputSize.Height);
        }
    }
}
