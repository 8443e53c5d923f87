/*
 * Computes signed x and y residuals between a target point q and a point x mapped through an
 * eight-parameter projective transform a. It also gives their central-difference derivatives with
 * respect to one parameter.
 */
namespace JalmeTix.Imaging.PointModel
{
    public class DistanceFunction
    {
        public float GetFunctionValueX(float[] x, float[] q, float[] a)
        {
            // Shared denominator of the projective map; with a[6] = a[7] = 0 it is 1 and the map
            // is affine, e.g. identity a = {1,0,0,0,1,0,0,0} maps x = (2,3) to (2,3).
            float denom = x[0] * a[6] + x[1] * a[7] + 1.0f;
            float result = (x[0] * a[0] + x[1] * a[1] + a[2]) / denom;
            return q[0] - result;
        }

        public float GetFunctionValueY(float[] x, float[] q, float[] a)
        {
            float denom = x[0] * a[6] + x[1] * a[7] + 1.0f;

            float result = (x[0] * a[3] + x[1] * a[4] + a[5]) / denom;
            return q[1] - result;
        }

        public float GetPartialDerivativeX(float[] x, float[] q, float[] a, int parameterIndex)
        {
            // Central difference with step 0.0005, taken on a copy of a so the caller's parameters
            // are left unchanged.
            float h = 0.0005f;
            float[] newA = new float[a.Length];

            for (int i = 0; i < a.Length; i++)
            {
                newA[i] = a[i];
            }


            newA[parameterIndex] = a[parameterIndex] + h;
            float f1 = this.GetFunctionValueX(x, q, newA);


            newA[parameterIndex] = a[parameterIndex] - h;
            float f2 = this.GetFunctionValueX(x, q, newA);

            return (f1 - f2) / (2 * h);
        }

        public float GetPartialDerivativeY(float[] x, float[] q, float[] a, int parameterIndex)
        {
            float h = 0.0005f;
            float[] newA = new float[a.Length];

            for (int i = 0; i < a.Length; i++)
            {
                    newA[i] = a[i];
            }


            newA[parameterIndex] = a[parameterIndex] + h;
            float f1 = this.GetFunctionValueY(x, q, newA);

            newA[parameterIndex] = a[parameterIndex] - h;
            float f2 = this.GetFunctionValueY(x, q, newA);

            return (f1 - f2) / (2 * h);
        }
    }
}
