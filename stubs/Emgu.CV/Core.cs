// Stand-in for Emgu.CV (not served; its runtime is native and x64-only): the array interfaces,
// Matrix<T>, Mat, the colour and key-point structures, the term criteria and the enums that
// JalmeTix.Imaging.Android uses, all in managed code.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Emgu.CV
{
    /// <summary>Something a CvInvoke function can read: an Image, a Matrix or a Mat.</summary>
    public interface IInputArray
    {
    }

    /// <summary>Something a CvInvoke function can write: a Matrix or a Mat.</summary>
    public interface IOutputArray
    {
    }

    /// <summary>A colour type: its number of channels.</summary>
    public interface IColor
    {
        int Dimension { get; }
    }

    /// <summary>Lets results be written into a Matrix or Mat, whatever its element type.</summary>
    internal interface IMatrixTarget
    {
        void Assign(int rows, int cols, double[] values);
    }

    /// <summary>A dense rows x cols matrix of T.</summary>
    public class Matrix<T> : IInputArray, IOutputArray, IMatrixTarget where T : struct
    {
        private T[,] _data;

        public Matrix(int rows, int cols)
        {
            _data = new T[rows, cols];
        }

        public T this[int row, int col]
        {
            get { return _data[row, col]; }
            set { _data[row, col] = value; }
        }

        /// <summary>The sum of all elements.</summary>
        public double Sum
        {
            get
            {
                double sum = 0;
                foreach (T value in _data)
                {
                    sum += Convert.ToDouble(value);
                }
                return sum;
            }
        }

        /// <summary>Column col as a rows x 1 matrix (a copy; Emgu shares the data, which only matters for writes).</summary>
        public Matrix<T> GetCol(int col)
        {
            Matrix<T> column = new Matrix<T>(_data.GetLength(0), 1);
            for (int r = 0; r < _data.GetLength(0); r++)
            {
                column._data[r, 0] = _data[r, col];
            }
            return column;
        }

        /// <summary>Takes the values (row-major); an empty source clears the matrix and keeps its shape.</summary>
        void IMatrixTarget.Assign(int rows, int cols, double[] values)
        {
            if (rows * cols == 0)
            {
                Array.Clear(_data);
                return;
            }
            if (rows != _data.GetLength(0) || cols != _data.GetLength(1))
            {
                _data = new T[rows, cols];
            }
            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < cols; c++)
                {
                    _data[r, c] = (T)Convert.ChangeType(values[r * cols + c], typeof(T));
                }
            }
        }
    }

    /// <summary>A matrix of doubles as returned by CvInvoke; empty when a function found no result.</summary>
    public class Mat : IInputArray, IOutputArray, IMatrixTarget
    {
        private int _rows;
        private int _cols;
        private double[] _values;

        internal Mat(int rows, int cols, double[] values)
        {
            _rows = rows;
            _cols = cols;
            _values = values;
        }

        /// <summary>Copies the values into a Matrix or Mat (converted to its element type).</summary>
        public void CopyTo(IOutputArray m)
        {
            IMatrixTarget target = m as IMatrixTarget;
            if (target == null)
            {
                throw new NotSupportedException("Mat.CopyTo only writes into a Matrix<T> or a Mat");
            }
            target.Assign(_rows, _cols, (double[])_values.Clone());
        }

        void IMatrixTarget.Assign(int rows, int cols, double[] values)
        {
            _rows = rows;
            _cols = cols;
            _values = values;
        }
    }
}

namespace Emgu.CV.Structure
{
    /// <summary>One-channel (intensity) colour.</summary>
    public struct Gray : IColor
    {
        public int Dimension => 1;
    }

    /// <summary>Three channels in the order red, green, blue.</summary>
    public struct Rgb : IColor
    {
        public int Dimension => 3;
    }

    /// <summary>Three channels in the order blue, green, red.</summary>
    public struct Bgr : IColor
    {
        public int Dimension => 3;
    }

    /// <summary>A detected key point: its position and corner strength.</summary>
    public struct MKeyPoint
    {
        public PointF Point;
        public float Response;
    }

    /// <summary>When an iterative search stops: after MaxIter iterations, or earlier once a step is below Epsilon (if > 0).</summary>
    public struct MCvTermCriteria
    {
        public int MaxIter;
        public double Epsilon;

        public MCvTermCriteria(int maxIteration)
        {
            MaxIter = maxIteration;
            Epsilon = 0;
        }

        public MCvTermCriteria(int maxIteration, double eps)
        {
            MaxIter = maxIteration;
            Epsilon = eps;
        }
    }
}

namespace Emgu.CV.CvEnum
{
    /// <summary>Interpolation used by Image.Resize.</summary>
    public enum Inter
    {
        Linear = 1,
        Cubic = 2
    }

    /// <summary>Robust method of CvInvoke.FindHomography.</summary>
    public enum RobustEstimationAlgorithm
    {
        Ransac = 8
    }
}

namespace Emgu.CV.Util
{
    /// <summary>A growable list of points (nothing in the app uses it; PointModelFitter only imports the namespace).</summary>
    public class VectorOfPointF
    {
        private readonly List<PointF> _items = new List<PointF>();

        public VectorOfPointF()
        {
        }

        public VectorOfPointF(PointF[] values)
        {
            _items.AddRange(values);
        }

        public int Size => _items.Count;

        public PointF[] ToArray()
        {
            return _items.ToArray();
        }
    }
}

namespace Emgu.CV.VideoStab
{
    /// <summary>Base of the stabiliser's frame sources; only here so that PointModelFitter's using resolves.</summary>
    public abstract class FrameSource
    {
    }
}
