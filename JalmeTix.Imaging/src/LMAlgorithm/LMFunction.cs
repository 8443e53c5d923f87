using System;

namespace JalmeTix.Imaging.LMAlgorithm
{
    /// <summary>
    /// LMFunction is an abstract class that function classes needed for the Levenberg-Marquardt Algorithm
    /// need to implement according to the interface ILMFunction.
    /// Derived classes need to override GetY() and may override GetPartialDerivative if they do not want to
    /// use the default numerical differentiation implementation.
    ///
    /// LMFunction also implements GenerateData(), which is used to generate test data for the function
    /// represented by the object.
    /// </summary>
    public abstract class LMFunction : ILMFunction
    {
        /// <param name="x">the x value for which we want to obtain the corresponding y value</param>
        /// <param name="a">array which contains the parameters of the function</param>
        /// <returns>the y value resulting for the passed in x value, and parameter array a, according to our function.</returns>
        abstract public double GetY(double x, double[] a);

        /// <summary>
        /// This is a default numerical implementation of GetPartialDerivative. You can override this if you
        /// have an analytical solution for the partial derivatives of your gradient function. (It will improve
        /// the performance of your LM algorithm)
        /// </summary>
        /// <param name="x">the x value for which those partial derivatives are needed</param>
        /// <param name="a">array which contains the parameters of the function</param>
        /// <param name="parameterIndex">the index of the parameter that is needed to compute the partial derivative</param>
        virtual public double GetPartialDerivative(double x, double[] a, int parameterIndex)
        {
            // Central difference (f(a+d) - f(a-d)) / 2d, computed on a copy so the caller's
            // parameters stay unchanged. Example: for y = a0 * x at x = 3 it gives 3 for any a0.
            double delta = 1e-9;
            double res;

            // add a little delta parameter numerical differentiation
            double[] aa = new double[a.Length];
            for (int i = 0; i < a.Length; ++i) aa[i] = a[i];

            aa[parameterIndex] = a[parameterIndex] + delta;
            double pd = GetY(x, aa);

            aa[parameterIndex] = a[parameterIndex] - delta;
            double pn = GetY(x, aa);

            res = (pd - pn) / (2.0 * delta);

            return res;
        }

        /// <summary>
        /// Generate test data points according to the function represented by the LMFunction Object.
        /// </summary>
        /// <param name="a">the array of parameters</param>
        /// <param name="xValues">an array of x values.</param>
        /// <returns>an array of 2 arrays: first one represents the x values, second one the y values.</returns>
        public double[][] GenerateData(double[] a, double[] xValues)
        {
            var yValues = new double[xValues.Length];
            // The returned x array is the same instance that was passed in, not a copy.
            for (int i = 0; i < xValues.Length; ++i) yValues[i] = GetY(xValues[i], a);

            return new double[][] {xValues, yValues};
        }
    }

    /// <summary>
    /// LMFunction class for 4 PL function (dose-response function)
    /// http://www.spectroscopynow.com/features-a-articles,item,p5180,222.html
    /// https://www.kc.frb.org/publicat/sympos/1995/S95fuhrer.pdf
    /// </summary>
    public class FourPLFunction : LMFunction
    {
        /// <summary>
        /// y = d + (a - d) / (1 + (x / c)^b). At x = c the result is the midpoint (a + d) / 2, so a
        /// = 0 and d = 1 give 0.5.
        /// </summary>
        public override double GetY(double x, double[] a)
        {
            // a[0] = a, a[1] = b, a[2] = c, a[3] = d
            double res = (a[0] - a[3]) / (1.0 + Math.Pow((x / a[2]), a[1])) + a[3];
            return res;
        }
        override public double GetPartialDerivative(double x, double[] a, int parameterIndex)
        {
            // Case 1 takes Log(x / c). At x = 0 that is negative infinity and the product becomes
            // NaN, so a small positive x is used instead. GetY is not adjusted.
            if (x == 0) x = 0.00001;

            double res = 0;
            switch (parameterIndex)
            {
                case 0:
                    res = 1.0 / (1.0 + Math.Pow(x / a[2], a[1]));
                    break;
                case 1:
                    res = -(a[0] - a[3]) / Math.Pow(1.0 + Math.Pow(x / a[2], a[1]), 2.0) * Math.Pow(x / a[2], a[1]) * Math.Log(x / a[2]);
                    break;
                case 2:
                    res = (a[0] - a[3]) / Math.Pow(1.0 + Math.Pow(x / a[2], a[1]), 2.0) * Math.Pow(x / a[2], a[1]) * (a[1] / a[2]);
                    break;
                case 3:
                    // Equals 1 minus the case 0 derivative, since the weights on a and d sum to 1.
                    res = -1.0 / (1.0 + Math.Pow(x / a[2], a[1])) + 1.0;
                    break;
                default:
                    throw new System.ArgumentException("No valid parameter index: " + parameterIndex);
            }
            return res;
        }
    }

    /// <summary>
    /// LMFunction class for a polynomial; a[0] is the coefficient of the highest power of x.
    /// </summary>
    public class PolynomialFunction : LMFunction
    {
        private int _numParams;

        /// <summary>
        /// Only the array's length is kept. It fixes the degree, and later parameter arrays need at
        /// least that many entries.
        /// </summary>
        public PolynomialFunction(double[] paramsArray)
        {
            _numParams = paramsArray.Length;
        }

        /// <summary>
        /// Example with three parameters {2, 0, 1}: y = 2x² + 0x + 1, so x = 3 gives 19.
        /// </summary>
        public override double GetY(double x, double[] a)
        {
            double y = 0.0;

            for (int i = 0; i < _numParams; i++)
            {
                y += a[i]*Math.Pow(x,_numParams - 1 - i);
            }

            return y;
        }
       override public double GetPartialDerivative(double x, double[] a, int parameterIndex)
        {
            // The derivative with respect to a[i] is the power of x that a[i] multiplies, and it
            // does not depend on a. Math.Pow(0, 0) is 1, so the constant term gives 1 at x = 0.
            return Math.Pow(x,_numParams - 1 - parameterIndex);
        }
    }
}
