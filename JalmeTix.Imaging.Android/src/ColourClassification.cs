/*
 * Classifies colour by reducing a region to a two-value feature: the region is resized to 28x28,
 * converted to Lab, and channels 1 and 2 are averaged over all pixels. The Bitmap overload treats
 * the whole bitmap as one region and uses the first classifier. The EvrimexImage overload walks
 * the model's SvtInfoCollection, has the analyser extract each area using the homography, and
 * classifies area i with classifier i. The result is either a probability-thresholded label or an
 * averaged regression value. Each call rebuilds the public testing lists, so they reflect only the
 * latest call.
 */
using JalmeTix.Imaging.Classifier;
using JalmeTix.Imaging.PointModel;
using System;
using System.Collections.Generic;
using System.Text;
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using JalmeTix.Imaging.Algebra;
using JalmeTix.Imaging.Colour;
using JalmeTix.Imaging.ImageBasics;

namespace JalmeTix.Imaging.Android
{
    public class ColourClassification
    {
        // Size of input images.
        private Size _size;

        // Classifier list.
	    private List<ClassifierBase> _classifierList;

        // Minimum probability threshold.
	    private float _minProb;

        // Minimum proportion of pixels.
	    private float _minProportion;

        // Save counter.
	    private int _saveCounter;

        // PMF model.
	    private Model _pmfModel;

        // Number of average-colour areas.
	    private int _numAreas;

        // Save debug images?
	    private bool _saveDebugImages;

        // Do colour correction?
	    private bool _colourCorrection;

        
        // Analyser obj.
        private Analyser _analyser;

        // Stopwatch
        private System.Diagnostics.Stopwatch _stopwatch;
        private System.Diagnostics.Stopwatch _stopwatchCR;

        // Testing outputs
        public List<float[]> ClassProbability { get; private set; }
        public List<float[]> ClassifierInputVector { get; private set; }

        public ColourClassification(Model pmfModel, List<ClassifierBase> classifierList, float minProb, bool saveDebugImages = false, bool colourCorrection = false, float minProportion = 0.8f)
        {
            _pmfModel = pmfModel;
            _classifierList = classifierList;
            _minProb = minProb;

            // Area i is later classified with _classifierList[i], so the list must hold at least
            // as many classifiers as the model has areas.
            _numAreas = pmfModel.SvtInfoCollection.Count;

            // Both overloads shrink their input to this fixed 28x28 before averaging, so the
            // feature is always a mean over 784 pixels whatever the source size.
            _size = new Size(28, 28);

            _colourCorrection = colourCorrection;
            _saveDebugImages = saveDebugImages;
            _minProportion = minProportion;

            _analyser = new Analyser();


            _stopwatch = new System.Diagnostics.Stopwatch();
            _stopwatchCR = new System.Diagnostics.Stopwatch();
        }



        public string RunColourClassification(global::Android.Graphics.Bitmap bmpImage)
        {
            // Recreated on each call, so it holds only this frame's probabilities; this overload
            // uses only the first classifier in the list.
            ClassProbability = new List<float[]>();

            Image<Rgb, byte> bmp = bmpImage.ToImage<Rgb, byte>();
            Image<Rgb, byte> smallBmp = bmp.Resize(_size.Width, _size.Height, Inter.Cubic);
            float[,,] lab = ColourConversions.RGB2LAB(smallBmp.Data);

            float[] rgAverage = new float[2];
            int rows = lab.GetLength(0);
            int cols = lab.GetLength(1);

            for (int j = 0; j < rows; j++)
            {
                for (int k = 0; k < cols; k++)
                {
                    // Only Lab channels 1 and 2 are summed; channel 0 (lightness) is left out, so
                    // the feature has two values.
                    rgAverage[0] += lab[j, k, 1];
                    rgAverage[1] += lab[j, k, 2];
                }
            }

            // Example: a 28x28 grid gives 784 samples, so each channel sum is divided by 784 to
            // get its mean.
            rgAverage[0] /= (rows * cols);
            rgAverage[1] /= (rows * cols);

            var prob = _classifierList[0].PredictProbability(rgAverage);

            ClassProbability.Add(prob);

            string prediction = null;
            // A label is produced only if some class probability is strictly above _minProb;
            // otherwise "-" marks the frame as unclassified.
            if (Array.Exists(prob, element => element > _minProb))
            {
                prediction = _classifierList[0].Predict(rgAverage);
            }
            else
            {
                System.Console.WriteLine("Can't predict number, max probability is lower than threshold");
                prediction = "-";
            }

            return prediction;
        }

        public List<string> RunColourClassification(EvrimexImage evrimexImage, Matrix homography)
        {
            int width = evrimexImage.Width;
            int height = evrimexImage.Height;

            List<string> resultList = new List<string>();
            // ClassifierInputVector gets one feature pair per area, but ClassProbability only gets
            // entries for areas whose classifier is not a regression forest, so its indices can
            // fall out of step with the area index.
            ClassProbability = new List<float[]>();
            ClassifierInputVector = new List<float[]>();
            if (evrimexImage.Bitmap == null)
            {
                throw new InvalidOperationException("Can't run colour classification on EvrimexImage without its colour Bitmap initialized");
            }

            Image<Rgb,byte> input = evrimexImage.Bitmap.ToImage<Rgb, byte>();
            if (_colourCorrection)
            {
                _stopwatch.Start();
                input = RunColourCorrection(input, homography);
                _stopwatch.Stop();
                System.Console.WriteLine($"[Colour Correction Total Time = {_stopwatch.Elapsed.TotalMilliseconds}]");
                _stopwatch.Reset();
            }

            // Areas are visited in model order and results are appended in that order, so
            // resultList[i] belongs to SvtInfoCollection[i].
            for (int i = 0; i < _numAreas; i++)
            {
                List<float[]> corners = _pmfModel.SvtInfoCollection[i].StripCorners;
                int numSamplesRows = _pmfModel.SvtInfoCollection[i].SamplesRows;
                int numSamplesCols = _pmfModel.SvtInfoCollection[i].SamplesCols;


                string col = GetColour(homography, width, input.Data, corners, numSamplesRows, numSamplesCols, i);
                resultList.Add(col);
            }

            // Counts processed frames; the debug image names include it so each frame's files
            // differ.
            _saveCounter++;
            return resultList;
        }
        
        private Image<Rgb, byte> RunColourCorrection(Emgu.CV.Image<Rgb, byte> input, Matrix homography)
        {
            _stopwatchCR.Start();
            throw new NotImplementedException("No Colour Correction Algorithm is available");
        }

        private string GetColour(Matrix homography, int width, byte[,,] rgbArray, List<float[]> corners, int numSamplesRows, int numSamplesCols, int indexArea)
        {
            string prediction = null;

            // The analyser samples the area described by the corners and homography into a
            // numSamplesRows x numSamplesCols x channel float grid, which is copied into an 8-bit
            // image so it can be resized the same way as the bitmap path.
            float[,,] imageSpace = _analyser.ExtractFullArea(rgbArray, homography, corners, numSamplesRows, numSamplesCols);
            Image<Rgb, byte> imgTest = new Image<Rgb, byte>(numSamplesCols, numSamplesRows);
            var pixels = imgTest.Data;
            int channels = imgTest.NumberOfChannels;

            for (int i = 0; i < numSamplesRows; i++)
            {
                for (int j = 0; j < numSamplesCols; j++)
                {
                    for (int k = 0; k < channels; k++)
                    {
                        // The cast drops the fractional part of each sampled value.
                        pixels[i, j, k] = (byte)imageSpace[i, j, k];
                    }
                }
            }

            if (_saveDebugImages)
            {
                // Channels are reordered to BGR before saving; the file name carries the frame
                // counter and the area index.
                imgTest.Convert<Bgr, byte>().Save(global::Android.OS.Environment.ExternalStorageDirectory?.ToString() + "/PMFDemo/svt_test" + _saveCounter.ToString() + "_" + indexArea.ToString() + ".png");
            }

            imgTest = imgTest.Resize(_size.Width, _size.Height, Inter.Cubic);

            float[,,] lab = ColourConversions.RGB2LAB(imgTest.Data);

            // Feature vector obtained. L channel not used
            int rows = lab.GetLength(0);
            int cols = lab.GetLength(1);
            float[] rgAverage = new float[2];

            for (int j = 0; j < rows; ++j)
            {
                for (int k = 0; k < cols; ++k)
                {
                    rgAverage[0] += lab[j, k, 1];
                    rgAverage[1] += lab[j, k, 2];
                }
            }

            rgAverage[0] /= (rows * cols);
            rgAverage[1] /= (rows * cols);

            ClassifierInputVector.Add(rgAverage);

            // A forest flagged as a regressor returns numbers instead of class probabilities, so
            // the values it returns for the single input vector are averaged and the mean is
            // returned as text; an empty result array gives 0/0, which is NaN.
            if (_classifierList[indexArea] is ForestClassifier && (_classifierList[indexArea] as ForestClassifier).IsRegressor)
            {
                ForestClassifier regressForest = _classifierList[indexArea] as ForestClassifier;
                var input = new List<float[]>
                {
                    rgAverage
                };
                float[] preds = regressForest.PredictRegression(input);
                int nPreds = preds.Length;
                float averagePred = 0;

                for (int i = 0; i < nPreds; i++)
                {
                    averagePred += preds[i];
                }

                averagePred /= nPreds;
                // ToString uses the current culture, so the decimal separator follows the device
                // locale.
                prediction = averagePred.ToString();
            }
            else
            {
                var prob = _classifierList[indexArea].PredictProbability(rgAverage);

                ClassProbability.Add(prob);

                if (Array.Exists(prob, element => element > _minProb))
                {
                    prediction = _classifierList[indexArea].Predict(rgAverage);
                }
                else
                {
                    System.Console.WriteLine("Can't predict colour, maximum probability is lower than minimum probability threshold");
                    prediction = "-";
                }
            }

            return prediction;
        }
    }
}
