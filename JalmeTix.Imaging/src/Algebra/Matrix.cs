/*
 * Stores a dense matrix in a row-major two-dimensional array and solves linear systems with it.
 * Inverse passes an identity right-hand side to Solve, which sends square matrices to SolveLU and
 * all others to SolveQR. Both solvers start from copies of the matrix and of B, so neither operand
 * is changed.
 */
using System;
using JalmeTix.Imaging.CoreException;

namespace JalmeTix.Imaging.Algebra
{
    /// <summary>
    /// Dense matrix of doubles, indexed [row, column]. Solve uses an LU decomposition with partial
    /// pivoting for square systems and a Householder QR least-squares fit otherwise.
    /// </summary>
    public class Matrix
    {
        private readonly double[,] _a;

        public int RowDimension { get; }
        public int ColumnDimension { get; }

        /// <summary>
        /// Zero matrix of m rows and n columns.
        /// </summary>
        public Matrix(int m, int n)
        {
            RowDimension = m;
            ColumnDimension = n;
            _a = new double[m, n];
        }

        /// <summary>
        /// Matrix of m rows from a one-dimensional array packed by columns; (vals, 3) with three
        /// values gives a 3x1 column vector.
        /// </summary>
        public Matrix(double[] vals, int m) : this(m, m != 0 ? vals.Length / m : 0)
        {
            // Integer division picks the column count, so this catches lengths that do not divide:
            // seven values with m = 3 give two columns, and 6 != 7 throws.
            if (m * ColumnDimension != vals.Length)
                throw new ArgumentException("Array length must be a multiple of m.");

            for (int i = 0; i < m; i++)
                for (int j = 0; j < ColumnDimension; j++)
                    _a[i, j] = vals[i + j * m];
        }

        public double this[int row, int col]
        {
            get => _a[row, col];
            set => _a[row, col] = value;
        }

        public static Matrix Identity(int m, int n)
        {
            var identity = new Matrix(m, n);
            // Only the first min(m, n) diagonal entries are set, so a 3x2 identity has ones at [0,
            // 0] and [1, 1].
            for (int i = 0; i < Math.Min(m, n); i++)
                identity[i, i] = 1.0;
            return identity;
        }

        public Matrix Copy()
        {
            var copy = new Matrix(RowDimension, ColumnDimension);
            // Array.Copy treats a rectangular array as one flat row-major run, and both arrays
            // have the same shape, so every element lands in place.
            Array.Copy(_a, copy._a, _a.Length);
            return copy;
        }

        public Matrix Multiply(Matrix b)
        {
            if (b.RowDimension != ColumnDimension)
                throw new ArgumentException("Matrix inner dimensions must agree.");

            var c = new Matrix(RowDimension, b.ColumnDimension);
            for (int i = 0; i < RowDimension; i++)
                for (int j = 0; j < b.ColumnDimension; j++)
                {
                    double s = 0;
                    for (int k = 0; k < ColumnDimension; k++)
                        s += _a[i, k] * b._a[k, j];
                    c._a[i, j] = s;
                }
            return c;
        }

        public static Matrix operator *(Matrix a, Matrix b)
        {
            return a.Multiply(b);
        }

        /// <summary>
        /// Inverse of a square matrix, or the pseudo-inverse of a tall one.
        /// </summary>
        public Matrix Inverse()
        {
            // For a tall m x n matrix this is the n x m least-squares solution of A * X = I.
            return Solve(Identity(RowDimension, RowDimension));
        }

        /// <summary>
        /// Solution X of A * X = B: exact for a square A, least squares for a tall one.
        /// </summary>
        /// <exception cref="EvrimexCoreException">A is singular or rank deficient.</exception>
        public Matrix Solve(Matrix b)
        {
            if (b.RowDimension != RowDimension)
                throw new ArgumentException("Matrix row dimensions must agree.");

            return RowDimension == ColumnDimension ? SolveLU(b) : SolveQR(b);
        }

        private Matrix SolveLU(Matrix b)
        {
            int n = RowDimension;
            var lu = Copy()._a;
            var x = b.Copy();
            int nx = b.ColumnDimension;

            for (int k = 0; k < n; k++)
            {
                int p = k;
                // Partial pivoting: among rows k and below, the one with the largest magnitude in
                // column k wins, the earliest on a tie; only an exact zero pivot counts as
                // singular.
                for (int i = k + 1; i < n; i++)
                    if (Math.Abs(lu[i, k]) > Math.Abs(lu[p, k]))
                        p = i;

                if (lu[p, k] == 0)
                    throw new EvrimexCoreException("Matrix is singular.");

                // Swapping the same rows of X keeps each right-hand side with its equation, so no
                // permutation has to be stored.
                if (p != k)
                {
                    for (int j = 0; j < n; j++)
                        (lu[p, j], lu[k, j]) = (lu[k, j], lu[p, j]);
                    for (int j = 0; j < nx; j++)
                        (x._a[p, j], x._a[k, j]) = (x._a[k, j], x._a[p, j]);
                }

                for (int i = k + 1; i < n; i++)
                {
                    // The multiplier is applied to X in the same pass instead of being kept, so lu
                    // is only read in its upper triangle afterwards.
                    double f = lu[i, k] / lu[k, k];
                    for (int j = k; j < n; j++)
                        lu[i, j] -= f * lu[k, j];
                    for (int j = 0; j < nx; j++)
                        x._a[i, j] -= f * x._a[k, j];
                }
            }

            // Back substitution from the last row: U = [[2, 1], [0, 4]] and y = [5, 8] give x1 =
            // 2, then x0 = (5 - 1 * 2) / 2 = 1.5.
            for (int k = n - 1; k >= 0; k--)
                for (int j = 0; j < nx; j++)
                {
                    double s = x._a[k, j];
                    for (int i = k + 1; i < n; i++)
                        s -= lu[k, i] * x._a[i, j];
                    x._a[k, j] = s / lu[k, k];
                }

            return x;
        }

        private Matrix SolveQR(Matrix b)
        {
            int m = RowDimension;
            int n = ColumnDimension;
            if (m < n)
                throw new ArgumentException("Matrix has fewer rows than columns.");

            var qr = Copy()._a;
            var y = b.Copy();
            int nx = b.ColumnDimension;
            var rDiag = new double[n];

            // Householder reflections turn A into R and are applied to B on the way.
            for (int k = 0; k < n; k++)
            {
                double nrm = 0;
                for (int i = k; i < m; i++)
                    nrm = Hypot(nrm, qr[i, k]);

                if (nrm != 0.0)
                {
                    // Giving the norm the sign of the diagonal entry makes qr[k, k] end between 1
                    // and 2 after the next steps, so the divisions by it below never hit zero.
                    if (qr[k, k] < 0)
                        nrm = -nrm;
                    for (int i = k; i < m; i++)
                        qr[i, k] /= nrm;
                    // Column k from row k down now holds the Householder vector v, which
                    // overwrites the column, so R's diagonal is kept in rDiag instead.
                    qr[k, k] += 1.0;

                    for (int j = k + 1; j < n; j++)
                    {
                        double s = 0.0;
                        for (int i = k; i < m; i++)
                            s += qr[i, k] * qr[i, j];
                        // s = -(v . a_j) / v_k reflects column j through the plane normal to v.
                        s = -s / qr[k, k];
                        for (int i = k; i < m; i++)
                            qr[i, j] += s * qr[i, k];
                    }

                    // The same reflection is applied to every column of B, building Q-transpose
                    // times B.
                    for (int j = 0; j < nx; j++)
                    {
                        double s = 0.0;
                        for (int i = k; i < m; i++)
                            s += qr[i, k] * y._a[i, j];
                        s = -s / qr[k, k];
                        for (int i = k; i < m; i++)
                            y._a[i, j] += s * qr[i, k];
                    }
                }

                rDiag[k] = -nrm;
                // Only an exact zero norm fails: A = [[1, 0], [2, 0], [3, 0]] has a zero second
                // column and throws at k = 1.
                if (rDiag[k] == 0)
                    throw new EvrimexCoreException("Matrix is rank deficient.");
            }

            var x = new Matrix(n, nx);
            // Back substitution uses R's strict upper part from qr and its diagonal from rDiag,
            // reading only the first n rows of the transformed B; rows n to m - 1 hold the
            // residual and are not read.
            for (int k = n - 1; k >= 0; k--)
                for (int j = 0; j < nx; j++)
                {
                    double s = y._a[k, j];
                    for (int i = k + 1; i < n; i++)
                        s -= qr[k, i] * x._a[i, j];
                    x._a[k, j] = s / rDiag[k];
                }

            return x;
        }

        private static double Hypot(double a, double b)
        {
            return Math.Sqrt(a * a + b * b);
        }
    }
}
