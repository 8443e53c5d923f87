/*
 * Declares the prediction contract shared by the classifiers: from one float feature array, return
 * a label, a label with optional scores, or scores alone.
 */
using System;
namespace JalmeTix.Imaging.Classifier
{
    /// <summary>
    /// Base abstract class for classifiers
    /// </summary>
    public abstract class ClassifierBase
    {
        public abstract string Predict(float[] features);
        public abstract Tuple<string, float[]> Predict(float[] features, bool computeProbabilities = true);
        public abstract float[] PredictProbability(float[] features);
        protected ClassifierBase()
        {
        }
    }
}
