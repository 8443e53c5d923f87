/*
 * Builds 3x3 homogeneous matrices for mapping 2D points: a perspective transform fitted to four
 * point pairs, and a similarity transform that sends one point pair onto another. Translation sits
 * in the third column, so the results act on column vectors (x, y, 1).
 */
namespace JalmeTix.Imaging.Geometry
{
    using Algebra;

    public static class GeometryTransforms
    {
        public static Matrix GetPerspectiveTransform(Point2DF[] sourceArray, Point2DF[] destArray)
        {
            // Each pair (x,y)->(u,v) yields two rows, with the ninth matrix entry fixed at 1: row
            // i encodes x*h0 + y*h1 + h2 - x*u*h6 - y*u*h7 = u, and row i+4 the same for v. Only
            // indices 0 to 3 of each array are read.
            var leastSquares = new Matrix(8, 8);
            var matrixB = new Matrix(8, 1);

            for (var i = 0; i < 4; i++)
            {
                leastSquares[i, 0] = leastSquares[i + 4, 3] = sourceArray[i].X;
                leastSquares[i, 1] = leastSquares[i + 4, 4] = sourceArray[i].Y;
                leastSquares[i, 2] = leastSquares[i + 4, 5] = 1;
                leastSquares[i, 3] = leastSquares[i, 4] = leastSquares[i, 5] =
                    leastSquares[i + 4, 0] = leastSquares[i + 4, 1] = leastSquares[i + 4, 2] = 0;
                leastSquares[i, 6] = -sourceArray[i].X * destArray[i].X;
                leastSquares[i, 7] = -sourceArray[i].Y * destArray[i].X;
                leastSquares[i + 4, 6] = -sourceArray[i].X * destArray[i].Y;
                leastSquares[i + 4, 7] = -sourceArray[i].Y * destArray[i].Y;
                matrixB[i, 0] = destArray[i].X;
                matrixB[i + 4, 0] = destArray[i].Y;
            }

            // The solved h0..h7 fill the 3x3 result row by row.
            var matrixX = leastSquares.Solve(matrixB);
            return new Matrix(3, 3)
            {
                [0, 0] = matrixX[0, 0],
                [0, 1] = matrixX[1, 0],
                [0, 2] = matrixX[2, 0],
                [1, 0] = matrixX[3, 0],
                [1, 1] = matrixX[4, 0],
                [1, 2] = matrixX[5, 0],
                [2, 0] = matrixX[6, 0],
                [2, 1] = matrixX[7, 0],
                [2, 2] = 1.0
            };
        }

        public static Matrix GetSimilarityTransform(Point2DF p1, Point2DF p2, Point2DF q1, Point2DF q2)
        {
            double hDistX = p2.X - p1.X;
            double hDistY = p2.Y - p1.Y;

            double hDerX = q2.X - q1.X;
            double hDerY = q2.Y - q1.Y;

            var hDist = System.Math.Sqrt(hDistX * hDistX + hDistY * hDistY);
            // The scale factor is |q2-q1| / |p2-p1|. When p1 equals p2, the double division gives
            // Infinity or NaN rather than throwing.
            var hDer = System.Math.Sqrt(hDerX * hDerX + hDerY * hDerY) / hDist;


            var atan2 = System.Math.Atan2(hDistY, hDistX);
            var atan3 = System.Math.Atan2(hDerY, hDerX);


            // oScale rotates by -hAng. Example: p1=(0,0), p2=(1,0), q1=(10,10), q2=(10,12) gives
            // scale 2 and hAng -pi/2, and p2 maps to (0,2) and then to (10,12).
            var hAng = atan2 - atan3;

            var oTransFrom1 = new Matrix(3, 3);
            oTransFrom1[0, 0] = 1;
            oTransFrom1[1, 1] = 1;
            oTransFrom1[2, 2] = 1;
            oTransFrom1[0, 2] = -p1.X;
            oTransFrom1[1, 2] = -p1.Y;


            var oScale = new Matrix(3, 3);
            oScale[0, 0] = hDer * System.Math.Cos(hAng);
            oScale[0, 1] = hDer * System.Math.Sin(hAng);
            oScale[1, 0] = -hDer * System.Math.Sin(hAng);
            oScale[1, 1] = hDer * System.Math.Cos(hAng);
            oScale[2, 2] = 1;

            var oTransform2 = new Matrix(3, 3);
            oTransform2[0, 0] = 1;
            oTransform2[1, 1] = 1;
            oTransform2[2, 2] = 1;
            oTransform2[0, 2] = q1.X;
            oTransform2[1, 2] = q1.Y;

            // Applied right to left: move p1 to the origin, rotate and scale, then shift to q1.
            return oTransform2.Multiply(oScale.Multiply(oTransFrom1));
        }
    }
}
