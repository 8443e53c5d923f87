/*
 * Scores a model point by mapping it through an eight-parameter projective transform into an
 * integer distance map of the given size. It samples the map bilinearly and applies a Huber-style
 * robust transform with threshold S. LevenbergMarquardt uses it as its residual function and its
 * numeric derivative.
 */
using System;
using JalmeTix.Imaging.ImageBasics;

namespace JalmeTix.Imaging.PointModel
{
    public class HuberFunction
    {
        private Size _size;

        public double S { get; private set; }

        public HuberFunction(Size size)
        {
            _size = size;
            S = 15;
        }

        public double GetFunctionValue(float[] pArray, double[] parameters, int[] distMap)
        {
            double apScreenX = 0;

            int idxX = 0;
            int idxY = 0;

            double x = pArray[0];
            double y = pArray[1];

            double denom = x * parameters[0 + 6] + y * parameters[1 + 6] + 1.0;
            double denomInv = 1.0 / denom;

            apScreenX = (x * parameters[0 + 0] + y * parameters[0 + 1] + parameters[0 + 2]) * denomInv;
            double apScreenY = (x * parameters[3 + 0] + y * parameters[3 + 1] + parameters[3 + 2]) * denomInv;

            // Floor plus fractional parts s and t give bilinear weights; e.g. (10.25, 4.5) samples
            // cells (10,4), (11,4), (10,5), (11,5) weighted 0.375, 0.125, 0.375, 0.125.
            idxX = (int)Math.Floor(apScreenX);
            idxY = (int)Math.Floor(apScreenY);

            double s = apScreenX - idxX;
            double t = apScreenY - idxY;

            double old = 0;

            // Upper bounds exclude the last row and column so the +1 neighbours stay inside the
            // map; any other point scores 0.
            if (idxX >= 0 && idxX < (_size.Width - 1) && idxY >= 0 && idxY < ((_size.Height) - 1))
            {
                old = distMap[idxY * _size.Width + idxX] * (1.0f - s) * (1.0f - t) +
                       distMap[idxY * _size.Width + (idxX + 1)] * s * (1.0f - t) +
                       distMap[(idxY + 1) * _size.Width + idxX] * (1.0f - s) * t +
                       distMap[(idxY + 1) * _size.Width + (idxX + 1)] * s * t;

                if (Math.Abs(old) < S)
                {
                    return old;
                }
                else
                {
                    // Beyond S the result grows as a square root, so half its square equals the
                    // Huber loss S|d| − S²/2; with S = 15 and d = 20 this gives √375 ≈ 19.36.
                    return Math.Sqrt(2 * S * Math.Abs(old) - S * S);
                }
            }

            return 0.0;
        }

        public double GetPartialDerivative(float[] pArray, double[] parameters, int paramIdx, int[] distMap)
        {
            double h = 0.000000001;

            double[] parameters1 = new double[parameters.Length];

            Array.Copy(parameters, parameters1, parameters.Length);

            parameters1[paramIdx] = parameters[paramIdx] + h;
            double f1 = this.GetFunctionValue(pArray, parameters1, distMap);

            parameters1[paramIdx] = parameters[paramIdx] - h;
            double f2 = this.GetFunctionValue(pArray, parameters1, distMap);

            return (f1 - f2) / (2.0 * h);
        }

    }
}
