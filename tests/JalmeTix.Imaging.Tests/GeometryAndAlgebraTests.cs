/*
 * Checks Matrix and the geometry helpers against cases that can be solved by hand: a four-pair
 * perspective transform and its inverse, square and tall linear systems, a singular matrix, and
 * Point2D equality with null. Apply is the shared step that maps a point through a 3 x 3
 * transform.
 */
using JalmeTix.Imaging.Algebra;
using JalmeTix.Imaging.CoreException;
using JalmeTix.Imaging.Geometry;
using Xunit;

namespace JalmeTix.Imaging.Tests
{
    public class GeometryAndAlgebraTests
    {
        private static (double X, double Y) Apply(Matrix h, double x, double y)
        {
            // The point enters in homogeneous form (x, y, 1). Dividing by the third row removes
            // the projective scale.
            var p = h * new Matrix(new[] { x, y, 1.0 }, 3);
            return (p[0, 0] / p[2, 0], p[1, 0] / p[2, 0]);
        }

        [Fact]
        public void PerspectiveTransformMapsFourPairsAndItsInverseMapsBack()
        {
            var source = new[] { new Point2DF(0, 0), new Point2DF(200, 0), new Point2DF(200, 100), new Point2DF(0, 100) };
            var dest = new[] { new Point2DF(110, 95), new Point2DF(520, 120), new Point2DF(500, 390), new Point2DF(90, 360) };

            var h = GeometryTransforms.GetPerspectiveTransform(source, dest);
            var inverse = h.Inverse();

            for (var i = 0; i < 4; i++)
            {
                var mapped = Apply(h, source[i].X, source[i].Y);
                Assert.Equal(dest[i].X, mapped.X, 6);
                Assert.Equal(dest[i].Y, mapped.Y, 6);
            }
            // This point is not one of the four pairs. Sending it through the inverse and back
            // checks that Inverse undoes h everywhere, not only at the points h was built from.
            var back = Apply(inverse, 300, 250);
            var again = Apply(h, back.X, back.Y);
            Assert.Equal(300, again.X, 6);
            Assert.Equal(250, again.Y, 6);
        }

        [Fact]
        public void SolveAndInverseGiveTheKnownSolution()
        {
            // 2x + y - z = 8, -3x - y + 2z = -11, -2x + y + 2z = -3 has x = 2, y = 3, z = -1.
            var a = new Matrix(3, 3) { [0, 0] = 2, [0, 1] = 1, [0, 2] = -1, [1, 0] = -3, [1, 1] = -1, [1, 2] = 2, [2, 0] = -2, [2, 1] = 1, [2, 2] = 2 };
            var b = new Matrix(new[] { 8.0, -11, -3 }, 3);

            var x = a.Solve(b);
            Assert.Equal(2, x[0, 0], 9);
            Assert.Equal(3, x[1, 0], 9);
            Assert.Equal(-1, x[2, 0], 9);
            // Multiplying by the inverse must give the identity to nine decimals.
            var identity = a * a.Inverse();
            for (var i = 0; i < 3; i++)
                for (var j = 0; j < 3; j++)
                    Assert.Equal(i == j ? 1.0 : 0.0, identity[i, j], 9);

            // A tall system is solved by least squares: the line through (0,1), (1,3), (2,5), (3,7) is 2t + 1.
            var tall = new Matrix(4, 2);
            var y = new Matrix(4, 1);
            for (var t = 0; t < 4; t++)
            {
                tall[t, 0] = t;
                tall[t, 1] = 1;
                y[t, 0] = 2 * t + 1;
            }
            // The columns are t and 1, so the solution holds the slope first and the intercept
            // second. The samples lie exactly on the line, so the least-squares answer is exact.
            var line = tall.Solve(y);
            Assert.Equal(2, line[0, 0], 9);
            Assert.Equal(1, line[1, 0], 9);
        }

        [Fact]
        public void SingularMatrixIsRefused()
        {
            // The second row is twice the first, so the determinant is 1 * 4 - 2 * 2 = 0.
            var a = new Matrix(2, 2) { [0, 0] = 1, [0, 1] = 2, [1, 0] = 2, [1, 1] = 4 };

            Assert.Throws<EvrimexCoreException>(() => a.Inverse());
        }

        [Fact]
        public void Point2DComparesWithNull()
        {
            Point2D missing = null;
            var p = new Point2D(3, 4);

            // The operators accept null on either side and compare by coordinates, so swapping the
            // coordinates makes the points unequal.
            Assert.True(p != null);
            Assert.False(p == null);
            Assert.True(missing == null);
            Assert.True(p == new Point2D(3, 4));
            Assert.True(p != new Point2D(4, 3));
        }
    }
}
