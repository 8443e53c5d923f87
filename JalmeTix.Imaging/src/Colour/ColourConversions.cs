/*
 * Converts an image held as a rows × columns × channels byte array into CIE XYZ, then CIE L*a*b*
 * floats, pixel by pixel. RGB2XYZ reads channels 0, 1 and 2 as red, green and blue, linearises
 * them and applies a 3×3 matrix. XYZ2LAB divides by a fixed reference white and applies the
 * cube-root mapping. RGB2LAB chains the two.
 */
using System;

namespace JalmeTix.Imaging.Colour
{
    public static class ColourConversions
    {
        /// <summary>
        /// Converts the RGB to XYZ colour space.
        /// </summary>
        /// <returns>The RGB to XYZ.</returns>
        /// <param name="rgb">Rgb data.</param>
        public static float[,,] RGB2XYZ(byte[,,] rgb)
        {
            int rank = rgb.Rank;
            int rows = rgb.GetLength(0);
            int cols = rgb.GetLength(1);
            // Rank is always 3 for a three-dimensional array, so the output always has three
            // channels, and input channels beyond index 2 are ignored.
            float[,,] xyz = new float[rows, cols, rank];
            double theta = 0.04045;
            double T = 12.92;
            double exponent = 2.4;
            double offset = 0.055;
            double scale = 1.055;
            for (int i = 0; i < rows; i++)
            {
                for (int j = 0; j < cols; j++)
                {
                    double r = rgb[i, j, 0] / 255.0;
                    double g = rgb[i, j, 1] / 255.0;
                    double bb = rgb[i, j, 2] / 255.0;
                    // Values above theta go through the sRGB power curve, and lower values are
                    // scaled linearly. For example, 255 gives 1.0 and stays 1.0, while 5 gives
                    // about 0.0196, which becomes 0.0196/12.92 ≈ 0.0015.
                    r = r > theta ? Math.Pow(((r + offset) / scale), exponent) : r / T;
                    g = g > theta ? Math.Pow(((g + offset) / scale), exponent) : g / T;
                    bb = bb > theta ? Math.Pow(((bb + offset) / scale), exponent) : bb / T;
                    // For white (255,255,255) every channel is 1.0, giving X ≈ 0.9505, Y = 1.0 and
                    // Z ≈ 1.0888, which is close to the reference white used in XYZ2LAB.
                    xyz[i, j, 0] = (float)(r * 0.412453 + g * 0.357580 + bb * 0.180423);
                    xyz[i, j, 1] = (float)(r * 0.212671 + g * 0.715160 + bb * 0.072169);
                    xyz[i, j, 2] = (float)(r * 0.019334 + g * 0.119193 + bb * 0.950227);
                }
            }
            return xyz;
        }

        /// <summary>
        /// Converts the XYZ to LAB colour space.
        /// </summary>
        /// <returns>The XYZ to LAB.</returns>
        /// <param name="xyz">Xyz.</param>
        public static float[,,] XYZ2LAB(float[,,] xyz)
        {
            int rank = xyz.Rank;
            int rows = xyz.GetLength(0);
            int cols = xyz.GetLength(1);
            float[,,] lab = new float[rows, cols, rank];
            double value = 0.008856; // (6/29)**3
            const double refX = 0.950470;
            const double refY = 1.000000;
            const double refZ = 1.088830;
            for (int i = 0; i < rows; i++)
            {
                for (int j = 0; j < cols; j++)
                {
                    // Dividing by the reference white maps that white to x = y = z = 1, so its L
                    // is 116 − 16 = 100 and a = b = 0.
                    double x = xyz[i, j, 0] / refX;
                    double y = xyz[i, j, 1] / refY;
                    double z = xyz[i, j, 2] / refZ;
                    if (x > value)
                    {
                        x = Math.Pow(x, 1 / 3.0);
                    }
                    else
                    {
                        // Below the threshold the cube root is replaced by a straight line, so
                        // black (y = 0) yields 16/116 and L = 116·16/116 − 16 = 0.
                        x = 7.787 * x + (16 / 116.0);
                    }
                    if (y > value)
                    {
                        y = Math.Pow(y, 1 / 3.0);
                    }
                    else
                    {
                        y = 7.787 * y + (16 / 116.0);
                    }
                    if (z > value)
                    {
                        z = Math.Pow(z, 1 / 3.0);
                    }
                    else
                    {
                        z = 7.787 * z + (16 / 116.0);
                    }
                    lab[i, j, 0] = (float)(116 * y - 16);
                    lab[i, j, 1] = (float)(500 * (x - y));
                    lab[i, j, 2] = (float)(200 * (y - z));
                }
            }
            return lab;
        }

        /// <summary>
        /// Converts image pixel from RGB to LAB colour space.
        /// </summary>
        /// <returns>The RGB to LAB.</returns>
        /// <param name="rgb">Rgb.</param>
        public static float[,,] RGB2LAB(byte[,,] rgb)
        {
            return XYZ2LAB(RGB2XYZ(rgb));
        }


    }
}
