using System;
using System.Collections.Generic;
using System.Linq;

using JalmeTix.Imaging.Geometry;
using JalmeTix.Imaging.Algebra;
using JalmeTix.Imaging.PointModel;

namespace JalmeTix.Imaging.Analysis
{
    /// <summary>
    /// Selects how ExtractProfile samples the strip. No mode checks bounds, so every mapped sample
    /// must fall inside the image.
    /// </summary>
    public enum EModeExtraction
    {
        /// <summary>
        /// One pixel per sample, and each sample point is mapped through H on its own.
        /// </summary>
        NearestNeighbour,
        BilinearInterpolation,
        /// <summary>
        /// Bilinear sampling, then the median over rows in each column instead of the mean, so a
        /// few outlier rows do not shift the value.
        /// </summary>
        RobustMedian,
        /// <summary>
        /// Bilinear sampling, then the 20th percentile over rows in each column, which follows the
        /// darker rows of a line.
        /// </summary>
        PERCENT20
    }

    /// <summary>
    /// Abstract class for analysing a 1D strip signal. For implementing new
    /// baseline algorithms just inherit from this class and override AnalyserBase.GetBaseline
    /// </summary>
    public abstract class AnalyserBase
    {
        /// <summary>
        /// Per-row samples from the latest BilinearInterpolation call, sized nSampleRows x
        /// nSampleCols. Each call replaces it, and MedianProfile reads whatever is stored, so this
        /// is per-instance state carried between those two calls.
        /// </summary>
        private float[,] _allProfiles;
        #region Abstract Members
        /// <summary>
        /// Calculates the baseline of a 1D profile signal.
        /// </summary>
        /// <param name="profile"> Input 1D signal </param>
        /// <param name="baselineRegions"> N x 2 array of indices that represent the regions where the baseline fitting will be calculated.
        ///                                In these regions it is assumed that there is no peaks</param>
        /// <param name="baselineOrder"> If fitting algorithm is polynomial se this is the order of the polynom</param>
        /// <returns>Baseline values of the profile given the baseline regions and the fitting algorithm</returns>
        public abstract BaselineFitResult GetBaseline(float[] profile, List<int[]> baselineRegions, int baselineOrder);

        /// <summary>
        /// Align Profile jotting over the reference using cross correlation with subpixel shift. 
        /// </summary>
        /// <param name="profile">Profile to be shifted</param>
        /// <param name="reference">Reference profile or template</param>
        /// <returns> Returns the aligned profile ready to be compared to reference </returns>
        public abstract float[] AlignProfile(float[] profile, float[] reference, float dx = 1f);

        /// <summary>
        /// Align Profile with multiscale cross correlation
        /// </summary>
        /// <param name="profile">Profile to be shifted</param>
        /// <param name="reference">Reference or template profile</param>
        /// <param name="scales">Scales used in the cross correlation</param>
        /// <returns>Return the aligned profile ready to be compared to reference </returns>
        public abstract float[] AlignProfileMultiscale(float[] profile, float[] reference, float[] scales);

        /// <summary>
        /// Attempts to correct the control line profile using the PointModel scan regions and return the ICP score.
        /// </summary>
        /// <param name="profile">Profile to be corrected</param>
        /// <param name="pmfModel">Point model or PMF model defining the activation profile, Hook effect profile and so on</param>
        /// <param name="stripIdx">Index of the strip to be used in the pmfModel</param>
        public abstract ControlLineFittingResult ControlLineProfileCorrection(float[] profile, PointModel.Model pmfModel, int stripIdx);
        #endregion
        /// <summary>
        /// Extract a 1D profile given the image data array, the homography matrix, the corners of the strips
        /// and the numbers of rows n and columns m to interpolate the profile
        /// </summary>
        /// <param name="imgDataArray">Image data array, 1D</param>
        /// <param name="widthImage">Number of columns of the image</param>
        /// <param name="H">Homography matrix that converts points from Image1 to Image2</param>
        /// <param name="stripCorners">The corners of the test area in the image2: [topLeft, topRight, bottomLeft, bottomRight]</param>
        /// <param name="nSampleRows">Number of rows to interpolate the profile, orthogonal to direction of strips</param>
        /// <param name="nSampleCols">Number of columns to interpolate the profile. This is effectively the final length of the extracted profiles</param>
        /// <param name="modeExtraction">Enum that selects the extraction mode</param>
        public float[] ExtractProfile(
            int[] imgDataArray, int widthImage,
            Matrix H, List<float[]> stripCorners,
            int nSampleRows, int nSampleCols,
            EModeExtraction modeExtraction = EModeExtraction.NearestNeighbour)
        {
            // Every case replaces this array. A mode value outside the switch returns nSampleCols
            // zeros.
            var profile = new float[nSampleCols];
            switch (modeExtraction)
            {
                case EModeExtraction.NearestNeighbour:
                    profile = NearestNeighbourInterpolation<int>(
                        imgDataArray, widthImage, H, stripCorners, nSampleRows, nSampleCols
                    );
                    break;
                case EModeExtraction.BilinearInterpolation:
                    profile = BilinearInterpolation<int>(imgDataArray, widthImage, H, stripCorners, nSampleRows, nSampleCols);
                    break;
                case EModeExtraction.RobustMedian:
                    // This call must come first because it refills _allProfiles, which
                    // MedianProfile reads. Its mean profile is used only for its length.
                    var bilinearProfile = BilinearInterpolation<int>(imgDataArray, widthImage, H, stripCorners, nSampleRows, nSampleCols);
                    int lengthProfile = bilinearProfile.Length;
                    profile = MedianProfile(lengthProfile);
                    break;
                case EModeExtraction.PERCENT20:
                    BilinearInterpolation<int>(imgDataArray, widthImage, H, stripCorners, nSampleRows, nSampleCols);
                    profile = PercentileProfile(nSampleCols, 0.2f);
                    break;
            }
            return profile;
        }
        /// <summary>
        /// Same as float[] ExtractProfile(int[] imgDataArray, int widthImage, Matrix H, List<float[]> stripCorners, int nSampleRows, int nSampleCols), but with byte[] instead
        /// </summary>
        /// <param name="imgDataArray">Image data array, 1D</param>
        /// <param name="widthImage">Number of columns of the image</param>
        /// <param name="H">Homography matrix that converts points from Image1 to Image2</param>
        /// <param name="stripCorners">The corners of the test area in the image2: [topLeft, topRight, bottomLeft, bottomRight]</param>
        /// <param name="nSampleRows">Number of rows to interpolate the profile, orthogonal to direction of strips</param>
        /// <param name="nSampleCols">Number of columns to interpolate the profile</param>
        /// <returns>Profile</returns>
        public float[] ExtractProfile(
            byte[] imgDataArray, int widthImage,
            Matrix H, List<float[]> stripCorners,
            int nSampleRows, int nSampleCols, EModeExtraction modeExtraction = EModeExtraction.NearestNeighbour)
        {
            var profile = new float[nSampleCols];
           switch (modeExtraction)
            {
                case EModeExtraction.NearestNeighbour:
                    profile = NearestNeighbourInterpolation<byte>(
                        imgDataArray, widthImage, H, stripCorners, nSampleRows, nSampleCols
                    );
                    break;
                case EModeExtraction.BilinearInterpolation:
                    profile = BilinearInterpolation<byte>(imgDataArray, widthImage, H, stripCorners, nSampleRows, nSampleCols);
                    break;
                case EModeExtraction.RobustMedian:
                    // The ordering matches the int overload: the bilinear pass fills _allProfiles
                    // before the median is taken.
                    var bilinearProfile = BilinearInterpolation<byte>(imgDataArray, widthImage, H, stripCorners, nSampleRows, nSampleCols);
                    int lengthProfile = bilinearProfile.Length;
                    profile = MedianProfile(lengthProfile);
                    break;
                case EModeExtraction.PERCENT20:
                    BilinearInterpolation<byte>(imgDataArray, widthImage, H, stripCorners, nSampleRows, nSampleCols);
                    profile = PercentileProfile(nSampleCols, 0.2f);
                    break;
            }
            return profile;
        }
        /// <summary>
        /// Private method to do nearest neighbour interpolation to extract 1D profile
        /// </summary>
        /// <typeparam name="T">Type of the input image, it can be int, grayscale or uint, RGBC</typeparam>
        /// <param name="image">Image</param>
        /// <param name="widthImage">Width of the image doesn't need to be given explicitly in managed memory</param>
        /// <param name="H">Homography matrix</param>
        /// <param name="stripCorners">List of strip corners</param>
        /// <param name="nSampleRows">Number of rows to interpolate</param>
        /// <param name="nSampleCols">Number of columns to interpolate</param>
        /// <returns>1D profile</returns>
        private float[] NearestNeighbourInterpolation<T>(T[] image, int widthImage,
                                         Matrix H, List<float[]> stripCorners,
                                         int nSampleRows, int nSampleCols)
        {
            // The corners are in the space H maps from. The grid is built there and each point is
            // projected on its own, so perspective is applied per sample. Rows run from the top
            // edge (corners 0 and 1) to the bottom edge (corners 2 and 3), and columns run left to
            // right, so stripCorners needs at least four entries in that order.
            var profile = new float[nSampleCols];
            var leftEdgeX = GenerateLinearSpace((float)stripCorners[0][0], (float)stripCorners[2][0], nSampleRows);
            var leftEdgeY = GenerateLinearSpace((float)stripCorners[0][1], (float)stripCorners[2][1], nSampleRows);

            var rightEdgeX = GenerateLinearSpace((float)stripCorners[1][0], (float)stripCorners[3][0], nSampleRows);
            var rightEdgeY = GenerateLinearSpace((float)stripCorners[1][1], (float)stripCorners[3][1], nSampleRows);
            for (int row = 0; row < nSampleRows; row++)
            {
                var x = GenerateLinearSpace((float)leftEdgeX[row], (float)rightEdgeX[row], nSampleCols);
                var y = GenerateLinearSpace((float)leftEdgeY[row], (float)rightEdgeY[row], nSampleCols);
                for (int col = 0; col < nSampleCols; col++)
                {
                    // Nearest neighbour interpolation, only one point in the image, without linear interpolation!!
                    float tmp = (float)(H[2, 0] * x[col] + H[2, 1] * y[col] + H[2, 2]);
                    // This is the homogeneous divide by the third row of H. The (int) casts below
                    // truncate toward zero rather than round, so x = 12.9 reads column 12.
                    var xp = (float)((H[0, 0] * x[col] + H[0, 1] * y[col] + H[0, 2]) / tmp);
                    var yp = (float)((H[1, 0] * x[col] + H[1, 1] * y[col] + H[1, 2]) / tmp);
                    profile[col] += Convert.ToInt32(image[(int)yp * widthImage + (int)xp]);
                }
            }
            // Takes the mean over rows. With nSampleRows = 0 every value becomes 0/0 = NaN.
            for (int col = 0; col < nSampleCols; col++) profile[col] /= nSampleRows;
            return profile;
        }
        /// <summary>
        /// Private method to do bilinear interpolation to extract 1D profile
        /// </summary>
        /// <typeparam name="T">Type of the input image, it can be int, grayscale or uint, RGBC</typeparam>
        /// <param name="image">Image</param>
        /// <param name="widthImage">Width of the image doesn't need to be given explicitly in managed memory</param>
        /// <param name="H">Homography matrix</param>
        /// <param name="stripCorners">List of strip corners</param>
        /// <param name="nSampleRows">Number of rows to interpolate</param>
        /// <param name="nSampleCols">Number of columns to interpolate</param>
        /// <returns>1D profile</returns>
        private float[] BilinearInterpolation<T>(T[] image, int widthImage,
                                        Matrix H, List<float[]> stripCorners,
                                        int nSampleRows, int nSampleCols)
        {
            // Only the four corners go through H here. Interior points are spaced linearly between
            // the projected corners in image coordinates. Every entry of stripCorners is
            // projected, but only indices 0 to 3 are used.
            var profile = new float[nSampleCols];
            int nStrips = stripCorners.Count;
            // Reset before sampling so MedianProfile sees only this call's rows.
            _allProfiles = new float[nSampleRows, nSampleCols];
            var  listImageCoords = new List<float[]>();
            for (int s = 0; s < nStrips; s++)
            {
                // Perspective projection
                float tmp = (float)(H[2, 0] * stripCorners[s][0] + H[2, 1] * stripCorners[s][1] + H[2, 2]);
                var xp = (float)((H[0, 0] * stripCorners[s][0] + H[0, 1] * stripCorners[s][1] + H[0, 2]) / tmp);
                var yp = (float)((H[1, 0] * stripCorners[s][0] + H[1, 1] * stripCorners[s][1] + H[1, 2]) / tmp);
                listImageCoords.Add(new []{ xp, yp});
            }

            var projLeftEdgeX = GenerateLinearSpace(listImageCoords[0][0], listImageCoords[2][0], nSampleRows);
            var projLeftEdgeY = GenerateLinearSpace(listImageCoords[0][1], listImageCoords[2][1], nSampleRows);

            var projRightEdgeX = GenerateLinearSpace(listImageCoords[1][0], listImageCoords[3][0], nSampleRows);
            var projRightEdgeY = GenerateLinearSpace(listImageCoords[1][1], listImageCoords[3][1], nSampleRows);

            for (int row = 0; row < nSampleRows; row++)
            {
                var x = GenerateLinearSpace((float)projLeftEdgeX[row], (float)projRightEdgeX[row], nSampleCols);
                var y = GenerateLinearSpace((float)projLeftEdgeY[row], (float)projRightEdgeY[row], nSampleCols);
                for (int col = 0; col < nSampleCols; col++)
                { 
                    // Bilinear interpolation, multiple points in the image, linear interpolation
                    var ix = Math.Floor(x[col]);
                    var iy = Math.Floor(y[col]);
                    double alfa = x[col] - ix;
                    double beta = y[col] - iy;
                    double val11 = Convert.ToDouble(image[(int)iy * widthImage + (int)ix]);
                    // This reads one row down and one column right, so sample points must stay at
                    // least one pixel inside the right and bottom edges.
                    double val12 = Convert.ToDouble(image[(int)(iy + 1) * widthImage + (int)ix]);
                    double val21 = Convert.ToDouble(image[(int)iy * widthImage + (int)ix + 1]);
                    double val22 = Convert.ToDouble(image[(int)(iy + 1) * widthImage + (int)(ix + 1)]);
                    double finalval = val11 * (1 - beta) * (1 - alfa) +
                                         val12 * beta * (1 - alfa) +
                                         val21 * (1 - beta) * alfa +
                                         val22 * beta * alfa;
                    profile[col] += (float)finalval;
                    _allProfiles[row, col] = (float)finalval;
                }
            }
            // Same row mean as the nearest-neighbour path. _allProfiles keeps the unaveraged rows.
            for (int col = 0; col < nSampleCols; col++) profile[col] /= nSampleRows;
            return profile;
        }
        /// <summary>
        /// Extract full area of the strip, digitally cutting the strips
        /// </summary>
        /// <param name="imgDataArray">image data array </param>
        /// <param name="widthImage">width of the image</param>
        /// <param name="H">homography matrix</param>
        /// <param name="stripCorners">strip corners</param>
        /// <param name="nSampleRows">rows to extract</param>
        /// <param name="nSampleCols">columns to extract (length of the test strip)</param>
        /// <returns>1D with the grey values of the strip</returns>
        public float[] ExtractFullArea(int[] imgDataArray, int widthImage,
                                            Matrix H, List<float[]> stripCorners,
                                            int nSampleRows, int nSampleCols)
        {
            // Returns the raw grid without averaging, stored row-major, so sample (row, col) is at
            // row * nSampleCols + col. Corners go through H and the grid is spaced linearly
            // between them, as in BilinearInterpolation. Pixels are read by truncating
            // coordinates.
            var area = new float[nSampleRows * nSampleCols];
            int nStrips = stripCorners.Count;
            var listImageCoords = new List<float[]>();
            for (int s = 0; s < nStrips; s++)
            {
                // Perspective projection
                float tmp = (float)(H[2, 0] * stripCorners[s][0] + H[2, 1] * stripCorners[s][1] + H[2, 2]);
                var xp = (float)((H[0, 0] * stripCorners[s][0] + H[0, 1] * stripCorners[s][1] + H[0, 2]) / tmp);
                var yp = (float)((H[1, 0] * stripCorners[s][0] + H[1, 1] * stripCorners[s][1] + H[1, 2]) / tmp);
                listImageCoords.Add(new[] { xp, yp });
            }

            var projLeftEdgeX = GenerateLinearSpace(listImageCoords[0][0], listImageCoords[2][0], nSampleRows);
            var projLeftEdgeY = GenerateLinearSpace(listImageCoords[0][1], listImageCoords[2][1], nSampleRows);

            var projRightEdgeX = GenerateLinearSpace(listImageCoords[1][0], listImageCoords[3][0], nSampleRows);
            var projRightEdgeY = GenerateLinearSpace(listImageCoords[1][1], listImageCoords[3][1], nSampleRows);

            for (int row = 0; row < nSampleRows; row++)
            {
                var x = GenerateLinearSpace((float)projLeftEdgeX[row], (float)projRightEdgeX[row], nSampleCols);
                var y = GenerateLinearSpace((float)projLeftEdgeY[row], (float)projRightEdgeY[row], nSampleCols);
                for (int col = 0; col < nSampleCols; col++)
                {
                    area[row * nSampleCols + col] = imgDataArray[(int)y[col] * widthImage + (int)x[col]];
                }
            }
            return area;
        }
        /// <summary>
        /// Same as float[] ExtractFullArea(int[] imgDataArray, int widthImage, Matrix H, List<float[]> stripCorners, int nSampleRows, int nSampleCols)
        /// but with byte[] as input image type.
        /// </summary>
        /// <param name="imgDataArray">image data array </param>
        /// <param name="widthImage">width of the image</param>
        /// <param name="H">homography matrix</param>
        /// <param name="stripCorners">strip corners</param>
        /// <param name="nSampleRows">rows to extract</param>
        /// <param name="nSampleCols">columns to extract (length of the test strip)</param>
        /// <returns>1D with the grey values of the strip</returns>
        public float[] ExtractFullArea(byte[] imgDataArray, int widthImage,
                                            Matrix H, List<float[]> stripCorners,
                                            int nSampleRows, int nSampleCols)
        {
            // Byte version of the overload above, with the same grid, ordering and truncation.
            var area = new float[nSampleRows * nSampleCols];
            int nStrips = stripCorners.Count;
            var listImageCoords = new List<float[]>();
            for (int s = 0; s < nStrips; s++)
            {
                // Perspective projection
                float tmp = (float)(H[2, 0] * stripCorners[s][0] + H[2, 1] * stripCorners[s][1] + H[2, 2]);
                var xp = (float)((H[0, 0] * stripCorners[s][0] + H[0, 1] * stripCorners[s][1] + H[0, 2]) / tmp);
                var yp = (float)((H[1, 0] * stripCorners[s][0] + H[1, 1] * stripCorners[s][1] + H[1, 2]) / tmp);
                listImageCoords.Add(new[] { xp, yp });
            }

            var projLeftEdgeX = GenerateLinearSpace(listImageCoords[0][0], listImageCoords[2][0], nSampleRows);
            var projLeftEdgeY = GenerateLinearSpace(listImageCoords[0][1], listImageCoords[2][1], nSampleRows);

            var projRightEdgeX = GenerateLinearSpace(listImageCoords[1][0], listImageCoords[3][0], nSampleRows);
            var projRightEdgeY = GenerateLinearSpace(listImageCoords[1][1], listImageCoords[3][1], nSampleRows);

            for (int row = 0; row < nSampleRows; row++)
            {
                var x = GenerateLinearSpace((float)projLeftEdgeX[row], (float)projRightEdgeX[row], nSampleCols);
                var y = GenerateLinearSpace((float)projLeftEdgeY[row], (float)projRightEdgeY[row], nSampleCols);
                for (int col = 0; col < nSampleCols; col++)
                {
                    area[row * nSampleCols + col] = imgDataArray[(int)y[col] * widthImage + (int)x[col]];
                }
            }
            return area;
        }
        /// <summary>
        /// The same as ExtractFullArea(byte[] imgDataArray, int widthImage, Matrix H, List<float[]> stripCorners, int nSampleRows, int nSampleCols) but the input image is a 2D RGB byte array insted of 1D array
        /// </summary>
        /// <param name="rgbDataArray">RGB image, row, columns and 3 colors</param>
        /// <param name="H">homography matrix</param>
        /// <param name="stripCorners">the corners of the strips in the imageSource of the matrix H</param>
        /// <param name="nSampleRows">number of rows</param>
        /// <param name="nSampleCols">number of columns</param>
        public float[,,] ExtractFullArea(byte[,,] rgbDataArray,
                                             Matrix H, List<float[]> stripCorners,
                                             int nSampleRows, int nSampleCols)
        {
            // The output is indexed [row, col, channel] and the source [y, x, channel]. The source
            // needs at least three channels, and the mapped grid must lie inside its bounds.
            var rgbChannels = new float[nSampleRows, nSampleCols, 3];
            int nStrips = stripCorners.Count;
            var listImageCoords = new List<float[]>();
            for (int s = 0; s < nStrips; s++)
            {
                // Perspective projection
                float tmp = (float)(H[2, 0] * stripCorners[s][0] + H[2, 1] * stripCorners[s][1] + H[2, 2]);
                var xp = (float)((H[0, 0] * stripCorners[s][0] + H[0, 1] * stripCorners[s][1] + H[0, 2]) / tmp);
                var yp = (float)((H[1, 0] * stripCorners[s][0] + H[1, 1] * stripCorners[s][1] + H[1, 2]) / tmp);
                listImageCoords.Add(new[] { xp, yp });
            }

            var projLeftEdgeX = GenerateLinearSpace(listImageCoords[0][0], listImageCoords[2][0], nSampleRows);
            var projLeftEdgeY = GenerateLinearSpace(listImageCoords[0][1], listImageCoords[2][1], nSampleRows);

            var projRightEdgeX = GenerateLinearSpace(listImageCoords[1][0], listImageCoords[3][0], nSampleRows);
            var projRightEdgeY = GenerateLinearSpace(listImageCoords[1][1], listImageCoords[3][1], nSampleRows);

            for (int row = 0; row < nSampleRows; row++)
            {
                var x = GenerateLinearSpace((float)projLeftEdgeX[row], (float)projRightEdgeX[row], nSampleCols);
                var y = GenerateLinearSpace((float)projLeftEdgeY[row], (float)projRightEdgeY[row], nSampleCols);
                for (int col = 0; col < nSampleCols; col++)
                {
                    rgbChannels[row, col, 0] = rgbDataArray[(int)y[col], (int)x[col], 0];
                    rgbChannels[row, col, 1] = rgbDataArray[(int)y[col], (int)x[col], 1];
                    rgbChannels[row, col, 2] = rgbDataArray[(int)y[col], (int)x[col], 2];
                }
            }
            return rgbChannels;
        }
        /// <summary>
        /// Private method that calculates the median from the extracted profiles
        /// (_allProfiles was stored during the extraction process)
        /// </summary>
        private float[] MedianProfile(int lengthProfile)
        {
            // Gives the median per column of the rows stored by the last BilinearInterpolation.
            // lengthProfile must not exceed the column count of _allProfiles. If no bilinear
            // extraction has run, _allProfiles is null and this throws.
            var profile = new float[lengthProfile];
            var rows = _allProfiles.GetLength(0);
            for (int col = 0; col < lengthProfile; col++) { 
                // A fresh array is built per column because GetMedian sorts in place and must not
                // reorder _allProfiles.
                var colValues = new float[rows];
                for (int row = 0; row < rows; row++)
                {
                    colValues[row] = _allProfiles[row, col];
                }
                profile[col] = GetMedian(colValues);
            }
            return profile;
        }
        /// <summary>
        /// Gives the given percentile per column of the rows stored by the last
        /// BilinearInterpolation; 0.2 takes the value that a fifth of the rows lie below.
        /// </summary>
        private float[] PercentileProfile(int lengthProfile, float percentile)
        {
            var profile = new float[lengthProfile];
            var rows = _allProfiles.GetLength(0);
            var colValues = new float[rows];
            for (int col = 0; col < lengthProfile; col++)
            {
                for (int row = 0; row < rows; row++)
                    colValues[row] = _allProfiles[row, col];
                Array.Sort(colValues);
                profile[col] = colValues[(int)(percentile * (rows - 1))];
            }
            return profile;
        }
        /// <summary>
        /// Gets the median of an array of float values. The array is sorted in place.
        /// </summary>
        public float GetMedian(float[] array)
        {
            int numberCount = array.Length;
            // This sorts the caller's array. An empty input reaches array[-1] and throws
            // IndexOutOfRangeException.
            Array.Sort(array);

            float median = -1;
            // For example, {5, 1, 3, 2} sorts to {1, 2, 3, 5} with median (2 + 3) / 2 = 2.5. An
            // odd length takes the middle element.
            if (numberCount % 2 == 0)
            {
                median = (array[numberCount / 2 - 1] + array[numberCount / 2]) / 2;
            }
            else
            {
                median = array[numberCount / 2];
            }
            return median;
        }

        /// <summary>
        /// Operates control line and test lines peak metrics, also convert the profiles and baseline into result class
        /// </summary>
        /// <param name="profile">Extracted profile, it is assumed that edges of the profile do not contain important information</param>
        /// <param name="stripInfo">Contains the information about the start, end, and geometrical boundaries of the test strips.
        /// This information is for example the number of test strips, the anatomic name of the test line wanted to be analysed,
        /// the geometrical information of the srips, and the baseline and test line regions.</param>
        /// <param name="baselineOrder"> polynomial order if the baseline algoritm is polynomial.</param>
        public AnalyserResult OperateAnalysis(float[] profile, StripInfo stripInfo, int baselineOrder = 2)
        {
            // Result analysis class that contains all the information about this particular profile.
            var analysisResult = new AnalyserResult();
            analysisResult.Profile = profile;
            // Every test region gets metrics. Only the first control region is used, so
            // ControlProfileRegion needs at least one entry.
            int nTest = stripInfo.TestProfileRegion.Count;

            // Get Baseline
            var baselineResults = GetBaseline(profile, stripInfo.BaselineProfileRegion, baselineOrder);
            analysisResult.Baseline = baselineResults.Baseline;
            // Control Line Metrics
            var testMetrics = GetPeakMetrics(profile, analysisResult.Baseline, stripInfo.TestProfileRegion);
            var ctrlMetrics = GetPeakMetrics(profile, analysisResult.Baseline, stripInfo.ControlProfileRegion);
            // Y is the height, X the sample index stored as a float, and the area is summed below
            // the baseline.
            analysisResult.CLineHeight = ctrlMetrics[0].PeakHeight.Y;
            analysisResult.CLinePosition = ctrlMetrics[0].PeakHeight.X;
            analysisResult.CLineArea = ctrlMetrics[0].Area;

            // Test lines
            analysisResult.TLineHeight = new List<float>();
            analysisResult.TLinePosition = new List<float>();
            analysisResult.TLineArea = new List<float>();
            analysisResult.TCHeightRatio = new List<float>();
            analysisResult.TCAreaRatio = new List<float>();
            for (int t = 0; t < nTest; t++)
            {
                var tHeight = testMetrics[t].PeakHeight.Y;
                var tArea = testMetrics[t].Area;
                analysisResult.TLineHeight.Add(tHeight);
                analysisResult.TLinePosition.Add(testMetrics[t].PeakHeight.X);
                analysisResult.TLineArea.Add(tArea);
                // Ratios
                var heightRatio = tHeight / analysisResult.CLineHeight;
                var areaRatio = tArea / analysisResult.CLineArea;
                // assert non NAN or infinity
                analysisResult.TCHeightRatio.Add(Single.IsNaN(heightRatio) || Single.IsInfinity(heightRatio) ? 0 : heightRatio );
                analysisResult.TCAreaRatio.Add(Single.IsNaN(areaRatio) || Single.IsInfinity(areaRatio) ? 0 : areaRatio);
            }
            return analysisResult;
        }
        /// <summary>
        /// The same as AnalyserResult OperateAnalysis(float[] profile, StripInfo stripInfo, int baselineOrder = 2) but takes a List of profiles instead of one profile,
        /// The profiles are averaged out and therefore are processed as one profile.
        /// </summary>
        /// <param name="stripInfo">Contains the information about the start, end, and geometrical boundaries of the test strips.
        /// This information is for example the number of test strips, the anatomic name of the test line wanted to be analysed,
        /// the geometrical information of the srips, and the baseline and test line regions.</param>
        /// <param name="baselineOrder"> polynomial order if the baseline algoritm is polynomial.</param>
        public AnalyserResult OperateAnalysis(List<float[]> listProfiles, StripInfo stripInfo, int baselineOrder = 2)
        {
            // Unlike GetMeanProfile, there is no empty check, so an empty list throws on
            // listProfiles[0]. Every profile must be at least as long as the first, and extra
            // samples are ignored.
            int nProfiles = listProfiles.Count;
            int lenghtProfile= listProfiles[0].Length;
            var analysisResult = new AnalyserResult();
            // Average profiles into one mean profile
            var meanProfile = new float[lenghtProfile];
            for (int p = 0; p < lenghtProfile; p++)
            {
                for (int np = 0; np < nProfiles; np++)
                {
                    meanProfile[p] += listProfiles[np][p];
                }
                meanProfile[p] /= nProfiles;
            }
            // The mean goes through the single-profile overload, so the result's Profile is the
            // averaged one.
            return OperateAnalysis(meanProfile, stripInfo, baselineOrder);
        }

        /// <summary>
        /// Fill a float vector with n values spaced by 1 and centered at 0
        /// </summary>
        /// <param name="n">Number of points wanted</param>
        private float[] GenerateLinearSpace(int n)
        {
            // For example, n = 5 gives -2 to 2, n = 4 gives -1.5, -0.5, 0.5, 1.5, and n = 0 gives
            // an empty array.
            var space = new float[n];
            float tmp = ((float)n - 1) / 2; // could be negative
            for (int i = 0; i < n; i++) space[i] = -tmp + i;
            return space;
        }
        /// <summary>
        /// Generate a vector of values in the range of the initial and final values
        /// </summary>
        /// <param name="init">first value</param>
        /// <param name="end">last value</param>
        /// <param name="nSamples">size of the vector</param>
        public float[] GenerateLinearSpace(float init, float end, int nSamples)
        {
            // Both ends are included. For example, init 2, end 4 and nSamples 5 give 2, 2.5, 3,
            // 3.5, 4. nSamples 1 returns init alone, which avoids dividing by zero.
            var space = new float[nSamples];
            if (nSamples == 1)
            {
                space[0] = init;
                return space;
            }
            float width = (end - init) / (nSamples - 1);
            for (int i = 0; i < nSamples; i++) space[i] = init + i * width;
            return space;
        }
        /// <summary>
        /// Generates a Gausian vector of the given size centered at 0 using mu = 0 and sigma
        /// </summary>
        /// <param name="sigma">Range of the Gaussian vector</param>
        public float[] GenerateGaussian(int size, float sigma)
        {
            // The centre value is 1 and the kernel is not normalised, because SmoothProfile
            // divides by the kernel sum. With an odd size, sigma 0 makes the centre 0/0 = NaN.
            var gaussKernel = new float[size];
            var x_kernel = GenerateLinearSpace(size);
            for (int i = 0; i < size; i++)
            {
                gaussKernel[i] = (float)Math.Exp(-0.5 * (x_kernel[i] / sigma) * (x_kernel[i] / sigma));
            }
            return gaussKernel;
        }
        /// <summary>
        /// Convolves the profile with a kernel. Kernels should have an odd number of values
        /// </summary>
        /// <param name="profile">Profile that will be smoothed</param>
        /// <param name="gaussKernel">Kernel used to smooth, gaussian, window kernels could be created from the GenerateGaussian method</param>
        public float[] SmoothProfile(float[] profile, float[] gaussKernel)
        {
            int length = profile.Length;
            int kernelSize = gaussKernel.Length;
            var smoothedProfile = new float[length];
            // Padding is added only at the end, with the last kernelSize - 1 samples mirrored.
            // This needs kernelSize - 1 <= length, or the copy index goes negative.
            int paddedSize = length + kernelSize - 1;
            var paddedProfile = new float[paddedSize];
            // BlockCopy counts bytes, hence the sizeof(float) factor.
            Buffer.BlockCopy(profile, 0, paddedProfile, 0, length * sizeof(float));
            for (int i = 0; i < kernelSize - 1; i++) paddedProfile[length + i] = profile[length - 1 - i];
            float kernelSum = 0;
            // Dividing by the sum keeps the mean level for a positive-sum kernel. A zero sum gives
            // NaN or Infinity.
            for (int i = 0; i < kernelSize; i++) kernelSum += gaussKernel[i];
            int j = 0, startPos;
            // With an odd size the loop writes exactly length outputs. For example, length 10 and
            // kernel 5 give a padded size of 14 with i running 2 to 11. Output j is the weighted
            // sum of padded samples j to j + kernelSize - 1, so its window is centred kernelSize /
            // 2 samples after j.
            if (kernelSize % 2 == 0) startPos = 0; else startPos = kernelSize / 2;
            for (int i = startPos; i < paddedSize - kernelSize / 2; i++)
            {
                float tmp = 0;
                for (int k = 0; k < kernelSize; k++) tmp += gaussKernel[k] * paddedProfile[i - startPos + k];
                smoothedProfile[j] = tmp / kernelSum;
                j++;
            }
            return smoothedProfile;
        }
        /// <summary>
        /// Get the mean profile from a list of profiles
        /// </summary>
        /// <param name="listProfiles">list of profiles to average</param>
        public float[] GetMeanProfile(List<float[]> listProfiles)
        {
            int nProfiles = listProfiles.Count;
            if (nProfiles == 0) throw new ArgumentException("List of Profiles have 0 elements");
            // All profiles must be at least as long as the first.
            int lenghtProfile = listProfiles[0].Length;
            var meanProfile = new float[lenghtProfile];
            for (int i = 0; i < lenghtProfile; i++)
            {
                for (int j = 0; j < nProfiles; j++)
                {
                    meanProfile[i] += listProfiles[j][i];
                }
                meanProfile[i] /= nProfiles;
            }
            return meanProfile;
        }
        /// <summary>
        /// Calculates the peak height, its position and the peak area below the baseline for each region of the profile
        /// </summary>
        private List<PeakMetric> GetPeakMetrics(float[] profile, float[] baseline, List<int[]> lims)
        {
            // Regions are [start, end) here: the end is exclusive, unlike AverageRegion, which
            // includes it.
            int nLims = lims.Count;
            var list = new List<PeakMetric>();
            for (int i = 0; i < nLims; i++)
            {
                // Only samples below the baseline count. If there are none, height is 0 and the
                // position stays at the region start. Area is the sum of the positive differences,
                // in grey level times samples.
                float localMaximum = 0;
                int localMaximumIdx = lims[i][0];
                float accumulator = 0;
                for (int j = lims[i][0]; j < lims[i][1]; j++)
                {
                    float diff = baseline[j] - profile[j];
                    if (diff > 0)
                    {
                        accumulator += diff;
                        if (diff > localMaximum)
                        {
                            localMaximum = diff;
                            localMaximumIdx = j;
                        }
                    }
                }
                var peakMetric = new PeakMetric(new Point2DF() { X = localMaximumIdx, Y = localMaximum }, accumulator);
                list.Add(peakMetric);
            }
            return list;
        }
        /// <summary>
        /// Check if the profile is overexposed in any of the regions passed
        /// </summary>
        /// <param name="profile"> Profile generaed by the nearest neighbour interpolation</param>
        /// <param name="regions"> list of pairs of numbers to fragment the profile: [[start_1, end_1], [start_2, end_2],...] </param>
        /// <param name="minExposureValue">The value of minimum exposure that will be tolerated. Default set to 250</param>
        /// <returns>Returns True if any of the profile regions are mean overexposed</returns>
        [Obsolete("IsProfileOverExposed(float[],List<int[]>) is deprecated, please use CheckProfileLevels(float[],List<int[]>)")]
        public bool IsProfileOverExposed(float[] profile, List<int[]> regions, int minExposureValue = 250)
        {
            // A region counts when its mean is strictly above the threshold. The first such region
            // returns true, and an empty list returns false.
            bool isExposed = false;
            int regionCount = regions.Count;
            for (int i = 0; i < regionCount; i++)
            {
                isExposed = AverageRegion(profile, regions[i]) > minExposureValue;
                if (isExposed) return isExposed;
            }
            return isExposed;
        }

        /// <summary>
        /// Check if the profile levels are in between a minimum and maximum value for all regions
        /// </summary>
        /// <param name="profile">Profile generated by the nearest neighbour extraction</param>
        /// <param name="regions">list of pair of numbers to fragment the profile: [[start_1, end_1], [start_2, end_2],...] </param>
        /// <param name="minLevel">minimum value of level grey</param>
        /// <param name="maxLevel">maximum value of level grey</param>
        public bool CheckProfileLevels(float[] profile, List<int[]> regions, int minLevel = 100, int maxLevel = 250)
        {
            // Bounds are inclusive. The first region outside them returns false, and an empty list
            // returns true.
            bool check = true;
            int regionCount = regions.Count;
            for (int i = 0; i < regionCount; i++)
            {
                var average = AverageRegion(profile, regions[i]);
                if (average < minLevel || average > maxLevel)
                {
                    check = false;
                    return check;
                }
            }
            return check;
        }
        /// <summary>
        /// Mean value of a region of the profile
        /// </summary>
        /// <param name="profile"> Profile generaed by the nearest neighbour interpolation</param>
        /// <param name="region"> array with two numbers only = [start, end] </param>
        /// <returns>Mean value of a region of the profile</returns>
        private float AverageRegion(float[] profile, int[] region)
        {
            float avg = 0;
            // Both ends are included, so [10, 14] averages 5 samples. The end must stay below
            // profile.Length.
            for (int i = region[0]; i <= region[1]; i++)
            {
                avg += profile[i];
            }
            return avg / (region[1] - region[0] + 1);
        }

    } // end of analyser class

}
