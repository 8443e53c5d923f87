/*
 * Fits the transform parameters of a HuberFunction to a set of 2-D points by Levenberg–Marquardt,
 * minimising half the sum of squared residuals read from a distance map. Iterate evaluates
 * residuals and a numeric Jacobian, builds the damped normal matrix JᵀJ + λI and the gradient Jᵀr,
 * and solves for a step by Gauss–Jordan inversion. It keeps the step only if it lowers chi-square,
 * dividing λ by ten on success and multiplying it by ten on failure. The parameter array passed in
 * is updated in place, so the caller sees fitted values through its own reference.
 */
using System;
using JalmeTix.Imaging.CoreException;

namespace JalmeTix.Imaging.PointModel
{
    public class LevenbergMarquardt
    {
        // input
        private HuberFunction _function;
        private int _iterationCount;
        private double[] _parameters;
        /// <summary>
        /// Trial parameters p − Δ for the step under test; copied into _parameters only when
        /// accepted.
        /// </summary>
        private double[] _incrementedParameters;
        /// <summary>
        /// Row [0] holds x coordinates and row [1] y coordinates; the length of row [0] sets the
        /// number of residuals.
        /// </summary>
        private float[][] _dataPoints;
        private int _dataPointsLength;
        private int[] _distMap;

        // current data
        private double _chi2;
        private double _incrementedChi2;


        private double _lambda;
        private double _dampLambda;
        private double[][] _jacobian;
        private int _jacobianRows;
        private int _jacobianCols;
        /// <summary>
        /// Damped normal matrix JᵀJ + λI, square in the parameter count; _metricI receives its
        /// inverse.
        /// </summary>
        private double[][] _metric;
        private int _metricRows;
        private int _metricCols;
        private double[][] _metricI;
        /// <summary>
        /// Gradient Jᵀr, one entry per parameter.
        /// </summary>
        private double[] _cost;
        private double[] _residuals;
        /// <summary>
        /// Backup of the residuals at the current parameters, restored when a trial step is
        /// rejected, because CalculateIncrementedChi2 overwrites _residuals.
        /// </summary>
        private double[] _residualsCopy;
        /// <summary>
        /// Replaced by the constructor argument, as is _maxIterations.
        /// </summary>
        private double _minDeltaChi2 = 1.0e-30f;
        private int _maxIterations = 100;
        private bool _success;

        private bool _stepAccepted;

        public LevenbergMarquardt(HuberFunction func, double[] parameters, float[][] datapoints, int[] distMap, float argDeltaChi2, int argMaxIter)
        {
            _dataPointsLength = datapoints[0].Length;
            _function = func;
            _parameters = parameters;
            _incrementedParameters = new double[parameters.Length];
            _dataPoints = datapoints;
            _minDeltaChi2 = argDeltaChi2;
            _maxIterations = argMaxIter;

            // λ starts small so the first step is close to a Gauss–Newton step.
            _lambda = 1.0e-3f;
            _dampLambda = 10;


            _dataPointsLength = _dataPoints[0].Length;
            _distMap = distMap;
            _jacobianRows = _dataPointsLength;
            _jacobianCols = parameters.Length;
            _jacobian = new double[_jacobianRows][];
            for (int i = 0; i < _jacobianRows; i++)
                _jacobian[i] = new double[_jacobianCols];

            _metricRows = parameters.Length;
            _metricCols = parameters.Length;
            _metric = new double[_metricRows][];
            for (int i = 0; i < _metricRows; i++)
                _metric[i] = new double[_metricCols];

            _metricI = new double[parameters.Length][];
            for (int i = 0; i < _metricRows; i++)
                _metricI[i] = new double[_metricCols];

            _cost = new double[parameters.Length];

            _residuals = new double[_jacobianRows];
            _residualsCopy = new double[_jacobianRows];

            _success = false;
        }

        public double[] Parameters
        {
            get
            {
                return _parameters;
            }
        }

        public int Iterations
        {
            get
            {
                return _iterationCount;
            }
        }

        public double Chi2
        {
            get
            {
                return _chi2;
            }
        }

        public bool Success
        {
            get
            {
                return _success;
            }
        }

        public void Iterate()
        {
            _iterationCount = 0;
            _stepAccepted = false;

            // Residuals and Jacobian are computed once at the starting parameters; inside the loop
            // the Jacobian is refreshed only after an accepted step, since a rejected step leaves
            // the parameters unchanged.
            CalculateResiduals(_parameters);
            CalculateJacobian();

            do
            {
                // At this point _residuals match _parameters: either the trial residuals of the
                // step just accepted or the backup restored after a rejection.
                Array.Copy(_residuals, _residualsCopy, _residuals.Length);

                _chi2 = CalculateChi2();

                if (_stepAccepted)
                {
                    CalculateJacobian();
                }

                CalculateMetricAndCost();
                _incrementedChi2 = CalculateIncrementedChi2();

                // Equal chi-square counts as a rejection; λ grows so the next pass takes a
                // shorter, more gradient-like step from the same point.
                if (_incrementedChi2 >= _chi2)
                {
                    _stepAccepted = false;
                    _lambda = _lambda * _dampLambda;
                    Array.Copy(_residualsCopy, _residuals, _residuals.Length);
                }
                else
                {
                    _stepAccepted = true;
                    _lambda = _lambda / _dampLambda;
                    Array.Copy(_incrementedParameters, _parameters, _parameters.Length);
                }

                _iterationCount++;

                // Success records whether the last pass changed chi-square by less than the
                // threshold, so stopping on the iteration limit alone leaves it false; Chi2 keeps
                // the value from before the last trial step.
                _success = Math.Abs(_chi2 - _incrementedChi2) < _minDeltaChi2;
            } while (!Stop());
        }

        public bool Stop()
        {
            // The count is checked after incrementing, so up to maxIterations + 1 passes run; e.g.
            // with 100 the loop ends once the count reaches 101.
            return Math.Abs(_chi2 - _incrementedChi2) < _minDeltaChi2 ||
                _iterationCount > _maxIterations;
        }

        /// <summary>
        /// Fills _residuals in place from the given parameters, one HuberFunction value per data
        /// point.
        /// </summary>
        private void CalculateResiduals(double[] arrayParams)
        {
            float[] pArray = new float[2];

            for (int j = 0; j < _dataPointsLength; j++)
            {
                pArray[0] = _dataPoints[0][j];
                pArray[1] = _dataPoints[1][j];

                _residuals[j] = _function.GetFunctionValue(pArray, arrayParams, _distMap);
            }
        }

        private double CalculateChi2()
        {
             double retValue = 0;

            for (int j = 0; j < _dataPointsLength; j++)
            {
                retValue += _residuals[j] * _residuals[j];
            }

            // Halved so that, with HuberFunction residuals, each term equals the Huber loss of its
            // distance.
            return retValue / 2.0;
        }

        /// <summary>
        /// One row per data point and one column per parameter, each a central-difference
        /// derivative at the current _parameters.
        /// </summary>
        private void CalculateJacobian()
        {
            float[] pArray = new float[2];

            for (int row = 0; row < _dataPointsLength; row++)
            {
                pArray[0] = _dataPoints[0][row];
                pArray[1] = _dataPoints[1][row];

                for (int col = 0; col < _jacobianCols; col++)
                {
                    _jacobian[row][col] = _function.GetPartialDerivative(pArray, _parameters, col, _distMap);
                }
            }
        }

        private void CalculateMetricAndCost()
        {
            GetMetric();
            GetCost();
        }

        /// <summary>
        /// Computes Δ = (JᵀJ + λI)⁻¹Jᵀr and tries p − Δ; the trial residuals overwrite _residuals,
        /// which Iterate restores on rejection.
        /// </summary>
        private double CalculateIncrementedChi2()
        {
            double[] d = GetDeltaParameters();
            
            for (int j = 0; j < _parameters.Length; j++)
            {
                _incrementedParameters[j] = _parameters[j] - d[j];
            }

            CalculateResiduals(_incrementedParameters);

            return CalculateChi2();
        }

        private void GetMetric()
        {
            double[][] transpose = Transpose(_jacobian, _jacobianRows, _jacobianCols);

            double v = 0.0;
            int row = 0;
            int rows = _parameters.Length;
            int cols = transpose[0].Length;

            for (int i = 0; i < rows; i++)
            {
                row = 0;
                // Each row is reallocated here, replacing the arrays made in the constructor.
                _metric[i] = new double[_parameters.Length];

                do
                {
                    v = 0.0;

                    for (int k = 0; k < cols; k++)
                    {
                        v += transpose[i][k] * _jacobian[k][row];
                    }

                    // λ is added to the diagonal only; a large λ makes the matrix close to λI, so
                    // the step approaches Jᵀr/λ, a short gradient step.
                    if (i == row)
                        _metric[i][row] = v + _lambda;
                    else
                        _metric[i][row] = v;
                    ++row;
                } while (row < _parameters.Length);
            }
        }

        /// <summary>
        /// Entry i is the dot product of Jacobian column i with the residuals at the current
        /// parameters.
        /// </summary>
        private void GetCost()
        {
            double[][] transpose = Transpose(_jacobian, _jacobianRows, _jacobianCols);

            double v = 0.0;
            int rows = _parameters.Length;
            int cols = transpose[0].Length;

            for (int i = 0; i < rows; i++)
            {
                v = 0.0;
                for (int j = 0; j < cols; j++)
                {
                    v += transpose[i][j] * _residuals[j];
                }

                _cost[i] = v;
            }
        }

        private double[] GetDeltaParameters()
        {
            double[] retVector = new double[_parameters.Length];

            GetMetricInverse();

            double sum = 0;
            int rows = _parameters.Length; 
            int cols = _parameters.Length;

            for (int i = 0; i < rows; i++)
            {
                sum = 0.0;

                for (int j = 0; j < cols; j++)
                {
                    sum += _metricI[i][j] * _cost[j];
                }

                retVector[i] = sum;
            }

            return retVector;
        }

        /// <summary>
        /// Inverts _metric into _metricI in place by Gauss–Jordan elimination with full pivoting,
        /// throwing EvrimexCoreException when a chosen pivot is exactly zero.
        /// </summary>
        private void GetMetricInverse()
        {
            double t; // helper
            double pivotRootVal;
            double pivotVal;
            int pivotRow = 0;
            int pivotCol = 0;

            for (int i = 0; i < _parameters.Length; i++)
            {
                for (int j = 0; j < _parameters.Length; j++)
                {
                    _metricI[i][j] = _metric[i][j];
                }
            }

            var rowIndexes = new int[_parameters.Length];
            var columnIndexes = new int[_parameters.Length];
            // Marks columns already used as pivots; since each pivot is moved to the diagonal, a
            // pivoted column index also marks its row as used.
            var columnPivoted = new int[_parameters.Length];

            for (int i = 0; i < columnPivoted.Length; i++)
            {
                columnPivoted[i] = 0;
            }

            for (int i = 0; i < _parameters.Length; i++) 
            { 
                pivotVal = 0.0;

                // Chooses the entry of largest magnitude among unused rows and columns; with >= a
                // later tie wins.
                for (int j = 0; j < _parameters.Length; j++)
                {
                    if (columnPivoted[j] != 1)
                    {
                        for (int k = 0; k < _parameters.Length; k++)
                        {
                            if (columnPivoted[k] != 0) continue;

                            if (Math.Abs(_metricI[j][k]) >= pivotVal)
                            {
                                pivotVal = Math.Abs(_metricI[j][k]);
                                pivotRow = j; 
                                pivotCol = k;
                            }
                        }
                    }
                }

                ++columnPivoted[pivotCol]; 

                // Swaps rows so the pivot lands on the diagonal at (pivotCol, pivotCol); the swap
                // is recorded so it can be undone on columns at the end.
                if (pivotRow != pivotCol)
                { 

                    for (int j = 0; j < _parameters.Length; j++)
                    {
                        t = _metricI[pivotRow][j];
                        _metricI[pivotRow][j] = _metricI[pivotCol][j]; // swap rows
                        _metricI[pivotCol][j] = t;
                    }
                }

                rowIndexes[i] = pivotRow;
                columnIndexes[i] = pivotCol;

                if (_metricI[pivotCol][pivotCol] == 0.0)
                {
                    throw new EvrimexCoreException("Matrix in LM is Singular");
                }

                pivotRootVal = 1.0 / _metricI[pivotCol][pivotCol];

                // Setting the pivot to 1 before scaling leaves 1/pivot in that slot, building the
                // inverse in the same storage.
                _metricI[pivotCol][pivotCol] = 1.0;

                for (int j = 0; j < _parameters.Length; j++)
                {
                    _metricI[pivotCol][j] *= pivotRootVal;
                }

                for (int j = 0; j < _parameters.Length; j++)
                {
                    if (j == pivotCol) continue;

                    t = _metricI[j][pivotCol];

                    // Zeroing before subtracting leaves −t/pivot in the pivot column, which is the
                    // inverse's entry for this elimination.
                    _metricI[j][pivotCol] = 0.0;

                    for (int k = 0; k < _parameters.Length; k++)
                    {
                        _metricI[j][k] -= _metricI[pivotCol][k] * t;
                    }
                }
            }

            // Row swaps made during elimination appear as column swaps in the inverse, so they are
            // undone in reverse order on columns.
            for (int i = _parameters.Length - 1; i >= 0; i--)
            {
                if (rowIndexes[i] != columnIndexes[i])
                {
                    for (int k = 0; k < _parameters.Length; k++)
                    {
                        t = _metricI[k][rowIndexes[i]];
                        _metricI[k][rowIndexes[i]] = _metricI[k][columnIndexes[i]];
                        _metricI[k][columnIndexes[i]] = t;
                    }
                }
            }
        }

        /// <summary>
        /// Returns a new colsInput × rowsInput array and leaves the input unmodified.
        /// </summary>
        double[][] Transpose(double[][] input, int rowsInput, int colsInput)
        {
            double[][] result = new double[colsInput][];

            for (int i = 0; i < colsInput; i++)
            {
                result[i] = new double[rowsInput];

                for (int j = 0; j < rowsInput; ++j)
                {
                    result[i][j] = input[j][i];
                }
            }

            return result;
        }
    }
}
