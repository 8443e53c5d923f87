/*
 * Recognises characters in image regions with a probability classifier fed by a
 * histogram-of-oriented-gradients feature. For an EvrimexImage, each DigitCollection entry becomes
 * one string. Each area in that entry is extracted from the luminance array using the homography,
 * resized to the feature size, turned into a vector by Featurize and classified, and the
 * characters are concatenated in area order. The Bitmap overload classifies a whole bitmap the
 * same way and records its result in ClassPredicted and ClassProbability. Featurize computes
 * gradients, bins them into per-cell orientation histograms with linear interpolation, then
 * normalises overlapping blocks of cells.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Emgu.CV;
using JalmeTix.Imaging.ImageBasics;
using JalmeTix.Imaging.Algebra;
using JalmeTix.Imaging.Classifier;
using JalmeTix.Imaging.PointModel;
using System.Linq;
using System.Text;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;

namespace JalmeTix.Imaging.Android
{
    public class DigitRecognition
    {
        // Info about the Evrimex PMF # model.
        // Size of input image for the SVM.
        private Size _size;

        // HoG params.
        private Size _cellSize;
        /// <summary>
        /// Block size counted in cells, width by height, used when normalising the histograms.
        /// </summary>
        private Size _cellsBlock;
        private int _numOrientations;

        // Number of Digit regions.
        private int _numRegionsRecognition;

        // Classifier to use.
	    private ClassifierBase _classifier;

        // Minimum probability threshold.
	    private float _minProb;

        // Save debug images.
	    private bool _saveDebugImages;

        // Save counter.
	    private int _saveCounter;

        // Point Model.
	    private Model _pmfModel;

        // Number of digits - i.e. number of Strip Info Objects.
	    private int _numDigits;

        // Stringbuilder.
	    private StringBuilder _strBld;

        // Analyser Obj.
	    private Analyser _analyser;

        // Class probability.
        public float[] ClassProbability { get; private set; }
        public string ClassPredicted { get; private set; } 

        public DigitRecognition(Model pmfModel, ClassifierBase classifier, Size sizeFeature, Size cellSize, int numOrientations, Size cellsBlock, float minProb = 0.5f, bool saveDebugImages = false)
        {
            _pmfModel = pmfModel;
            _classifier = classifier;
            _numDigits = _pmfModel.StripInfoCollection.Count;

            _size = sizeFeature;
            _cellSize = cellSize;
            _numOrientations = numOrientations;
            _cellsBlock = cellsBlock;
            _minProb = minProb;
            // Each DigitCollection entry yields one output string, built from the characters of
            // its RegionAreas.
            _numRegionsRecognition = _pmfModel.DigitCollection.Count;
            _saveDebugImages = saveDebugImages;
            _saveCounter = 0;

            // Reused for every region and cleared before each one, so an instance carries per-call
            // state between regions.
            _strBld = new StringBuilder();
            _analyser = new Analyser();
        }

        public List<string> RunDigitRecognition(EvrimexImage evrimexImage, Matrix H)
        {
            int width = evrimexImage.Width;
            int height = evrimexImage.Height;

            byte[] luminanceArray = evrimexImage.LuminanceArray;
            
            List<string> resultList = new List<string>(_numRegionsRecognition);
            for (int i = 0; i < _numRegionsRecognition; i++)
            {
                _strBld.Clear();

                List<StripInfo> listAreas = _pmfModel.DigitCollection[i].RegionAreas;
                for (int j = 0; j < listAreas.Count; j++)
                {
                    List<float[]> corners = listAreas[j].StripCorners;
                    int numSamplesRows = listAreas[j].SamplesRows;
                    int numSamplesCols = listAreas[j].SamplesCols;

                    // The image width goes to the analyser together with the flat luminance array;
                    // each area contributes exactly one character: the label, " " or "-".
                    string dig = GetNumber(H, width, luminanceArray, corners, numSamplesRows, numSamplesCols, listAreas[j].Name);
                    _strBld.Append(dig);
                }

                resultList.Add(_strBld.ToString());
            }

            _saveCounter++;
            return resultList;
        }
        
        private string GetNumber(Matrix H, int width, byte[] luminanceArray, List<float[]> corners, int numSamplesRows, int numSamplesCols, string name)
        {
            // The area comes back as a flat row-major array of numSamplesRows*numSamplesCols
            // values; e.g. with 20 columns, sample (2, 5) is area[45].
            float[] area = _analyser.ExtractFullArea(luminanceArray, width, H, corners, numSamplesRows, numSamplesCols);

            Image<Gray, float> imgTest = new Image<Gray, float>(numSamplesCols, numSamplesRows);
            var pixels = imgTest.Data;
            for (int i = 0; i < numSamplesRows; i++)
            {
                int rowNum = i * numSamplesCols;
                for (int j = 0; j < numSamplesCols; j++)
                {
                    pixels[i, j, 0] = area[rowNum + j];
                }
            }

            if (_saveDebugImages)
            {
                string path = global::Android.OS.Environment.ExternalStorageDirectory?.ToString() + "/JalmeTix.Imaging.Android.Test/DigitRecognition.DebugOutput";
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                // Files are named only after the area, so each frame overwrites the previous
                // frame's images.
                imgTest.Save(Path.Combine(path, name + ".png"));
            }

            // Resized with linear interpolation, whereas the Bitmap overload uses cubic, so the
            // two paths can give slightly different features for the same pixels.
            imgTest = imgTest.Resize(_size.Width, _size.Height, Inter.Linear);
            float[] hogVector = Featurize(imgTest);

            var prob = _classifier.PredictProbability(hogVector);

            string predDigit = null;
            // Prediction requires some class probability strictly above _minProb; the "empty"
            // label is turned into a space so a blank position still adds one character.
            if (Array.Exists(prob, element => element > _minProb))
            {
                predDigit = _classifier.Predict(hogVector);
                // Empty regions returns "empty", change it for " "
                if (predDigit == "empty")
                {
                    predDigit = " ";
                }
            }
            else
            {
                System.Console.WriteLine("Can't predict number, max probability is lower than threshold");
                predDigit = "-";
            }

            return predDigit;
        }

        public string RunDigitRecognition(global::Android.Graphics.Bitmap inputImage)
        {
            // The whole bitmap is converted to float grayscale; no homography or area extraction
            // happens on this path.
            Image<Gray, float> imageGray = inputImage.ToImage<Gray, float>();

            imageGray = imageGray.Resize(_size.Width, _size.Height, Inter.Cubic);

            float[] hogVector = Featurize(imageGray);

            var prob = _classifier.PredictProbability(hogVector);

            string predMethod = null;
            if (Array.Exists(prob, element => element > _minProb))
            {
            predMethod = _classifier.Predict(hogVector);
                if (predMethod == "empty")
                {
                    predMethod = " ";
                }
            }
            else
            {
                System.Console.WriteLine("Can't predict number, max probability is lower than threshold");
                predMethod = "-";
            }

            // Only this overload records the last prediction and its probabilities; the region
            // overload leaves both properties unchanged.
            ClassPredicted = predMethod;
            ClassProbability = prob;

            return predMethod;
        }

        private float[] Featurize(Image<Gray, float> image)
        {
            int nx = image.Width;
            int ny = image.Height;

            float[,,] data = image.Data;

            // Gradients
            float[] gradX = new float[nx * ny];
            float[] gradY = new float[nx * ny];

            for (int y = 0; y < ny; ++y)
            {
                for (int x = 0; x < nx; ++x)
                {
                    if (y > 0 && y < ny - 1)
                    {
                        gradX[y * nx + x] = data[y + 1, x, 0] - data[y - 1, x, 0];
                    }
                    if (x > 0 && x < nx - 1)
                    {
                        gradY[y * nx + x] = data[y, x + 1, 0] - data[y, x - 1, 0];
                    }
                }
            }
            
            // HoG (without normalization
            int cy = _cellSize.Height;
            int cx = _cellSize.Width;
            // Number of whole cells per side; e.g. 28 pixels with 4-pixel cells give 7.
            int ncy = ny / cy;
            int ncx = nx / cx;

            int sy = _cellsBlock.Height;
            int sx = _cellsBlock.Width;

            float[] cellOrientation = new float[nx * ny];
            float[] cellMagnitude = new float[nx * ny];
            for (int y = 0; y < ny; ++y)
            {
                int a = y * nx;
                for (int x = 0; x < nx; ++x)
                {
                    cellMagnitude[a + x] = (float)Math.Sqrt(gradX[a + x] * gradX[a + x] + gradY[a + x] * gradY[a + x]);
                    // Angle of atan2(gradX, gradY) in degrees, folded into [0, 180) so opposite
                    // gradient directions share a bin; e.g. -30 becomes -30 - floor(-30/180)*180 =
                    // 150.
                    double val = Math.Atan2(gradX[a + x], gradY[a + x]) * 180 / Math.PI;
                    double limit = 180;
                    cellOrientation[a + x] = (float)(val - Math.Floor(val / limit) * limit);
                }
            }

            float[,,] hogCell = new float[ncy, ncx, _numOrientations];
            float[] orientations = new float[_numOrientations];
            // Bin centres are evenly spaced from 0; with 9 orientations they are 0, 20, ..., 160.
            float ori = 180f / _numOrientations;
            for (int i = 0; i < _numOrientations; ++i)
            {
                orientations[i] = 0 + i * ori;
            }

            for (int y = 0; y < ny; ++y)
            {
                int a = y * nx;
                for (int x = 0; x < nx; ++x)
                {
                    float mag = cellMagnitude[a + x];
                    float orient = cellOrientation[a + x];

                    int x_in = x / cx;
                    int y_in = y / cy;

                    for (int oo = 0; oo < _numOrientations; ++oo)
                    {
                        // An angle exactly on a centre goes wholly to that bin; otherwise its
                        // magnitude is split between the two surrounding centres by distance, and
                        // the last bin pairs with 180, which wraps to bin 0.
                        if (orient == orientations[oo])
                        {
                            hogCell[y_in, x_in, oo] += mag;
                            break;
                        }
                        else
                        {
                            float ori_0 = orientations[oo];
                            int ind_0 = oo;

                            float ori_180 = -1;
                            int ind_180 = -1;

                            if (oo == _numOrientations - 1)
                            {
                                ori_180 = 180;
                                ind_180 = 0;
                            }
                            else
                            {
                                ori_180 = orientations[oo + 1];
                                ind_180 = oo + 1;
                            }

                            if (orient > ori_0 && orient < ori_180)
                            {
                                // Example with 20-degree bins: 30 lies between 20 and 40, so prop0
                                // = 1 - 10/20 = 0.5 and prop180 = 0.5; 25 would give 0.75 and
                                // 0.25.
                                float prop0 = 1 - Math.Abs(orient - ori_0) / (ori_180 - ori_0);
                                float prop180 = 1 - Math.Abs(orient - ori_180) / (ori_180 - ori_0);

                                hogCell[y_in, x_in, ind_0] += mag * prop0;
                                hogCell[y_in, x_in, ind_180] += mag * prop180;
                                break;
                            }
                        }
                    }
                }
            }

            // HoG normalized
            int ofx = ncy - sy + 1;
            int ofy = ncx - sx + 1;

            int vecLen = sx * sy * _numOrientations;

            // Length is positions times block length; e.g. 6*6 positions of 2x2 cells with 9 bins
            // give 36*36 = 1296 values.
            float[] normHogFeatureVector = new float[ofx * ofy * vecLen];
            float _Epsilon = (float)1E-5;
            for (int j = 0; j < ofy; ++j)
            {
                for (int i = 0; i < ofx; ++i)
                {
                    float[] vec = new float[vecLen];
                    int ind = 0;
                    float sumVec = 0;
                    for (int yb = 0; yb < sy; ++yb)
                    {
                        for (int xb = 0; xb < sx; ++xb)
                        {
                            for (int k = 0; k < _numOrientations; ++k)
                            {
                                float cell = hogCell[i + yb, j + xb, k];
                                // Cells are laid out row by row inside the block, so cell (yb, xb)
                                // starts at (yb*sx + xb)*_numOrientations.
                                vec[ind * _numOrientations + k] = cell;
                                sumVec += cell;
                            }

                            ++ind;
                        }
                    }

                    // All histogram entries are non-negative, so sqrt(sum^2 + epsilon) is about
                    // the block total and each block is scaled to sum to roughly 1; epsilon stops
                    // an all-zero block from dividing by zero.
                    float arg = (float)Math.Sqrt(sumVec * sumVec + _Epsilon);
                    // Blocks are stored row-major by position: block row i, then block column j.
                    int xx = i * ofy * vecLen + vecLen * j;
                    for (int cc = 0; cc < vecLen; ++cc)
                    {
                        normHogFeatureVector[xx + cc] = vec[cc] / arg;
                    }
                }
            }

            return normHogFeatureVector;
        }
    }
}
