using System;
using System.Collections.Generic;

namespace JalmeTix.Imaging.Classifier
{
    /// <summary>
    /// Random forest classifier and regressor
    /// </summary>
    public class ForestClassifier : ClassifierBase
    {
        /// <summary>
        /// TreeList starts empty. PredictProbability reads TreeList[0], so at least one tree must
        /// be added first.
        /// </summary>
        public ForestClassifier()
        {
            TreeList = new List<TreeNode>();
        }

        /// <summary>
        /// Gets or sets the version.
        /// </summary>
        /// <value>The version.</value>
        public string Version { get; set; }

        /// <summary>
        /// Gets or sets the classes.
        /// </summary>
        /// <value>The classes.</value>
        public String[] Classes { get; set; }

        /// <summary>
        /// Gets or sets the forest as list of trees.
        /// </summary>
        /// <value>The tree list.</value>
        public List<TreeNode> TreeList { get; set; }

        /// <summary>
        /// Regressor / Classifier flag.
        /// </summary>
        /// <value><c>true</c> if is regressor; otherwise, <c>false</c>.</value>
        public bool IsRegressor { get; set; }

        /// <summary>
        /// Predicted class and probabilities.
        /// </summary>
        /// <returns>The predicted class and probabilities.</returns>
        /// <param name="features">Set of extracted features.</param>
        public override Tuple<string, float[]> Predict(float[] features, bool computeProbabilities = true)
        {
            // Regressors refuse class prediction; use PredictRegression instead.
            if (IsRegressor)
                throw new InvalidOperationException("Can't predict class on Random Forest Regressor");

            var probs = PredictProbability(features);
            // Tied vote shares go to the lower class index.
            var max_idx = GetMaxIdx(probs);

            if (computeProbabilities)
            {
                return Tuple.Create<string, float[]>(Classes[max_idx], probs);
            }
            else
            {

                return Tuple.Create<string, float[]>(Classes[max_idx], null);
            }
        }

        /// <summary>
        /// Predict the specified vector.
        /// </summary>
        /// <returns>The predict.</returns>
        /// <param name="vector">Set of extracted features.</param>
        public override String Predict(float[] vector)
        {
            // The votes are still computed; only the probability array is dropped.
            return Predict(vector, false).Item1;
        }

        /// <summary>
        /// Gets the probabilities for classifiers.
        /// </summary>
        /// <returns>The probabilities.</returns>
        /// <param name="vector">Set of extracted features.</param>
        public override float[] PredictProbability(float[] vector)
        {
            if (IsRegressor)
                throw new InvalidOperationException("Can't predict class probabilities on Random Forest Regressor");


            int n_trees = TreeList.Count;
            // The vote length comes from the first tree's root Value. All trees must share that
            // class count.
            float[] probSum = new float[TreeList[0].Value.Length];

            //Count the votes for each class
            for (int t = 0; t < n_trees; t++)
            {
                // A node with negative Feature is a leaf. Internal nodes send values ≤ Threshold
                // to Children[0] and larger ones to Children[1].
                TreeNode node = TreeList[t];
                //Get the best fit path
                while (node.Feature >= 0)
                {
                    if (Convert.ToDouble(vector[node.Feature]) <= node.Threshold)
                    {
                        node = node.Children[0];
                    }
                    else
                    {
                        node = node.Children[1];
                    }
                }
                //Get the discriminated class
                int bestClass = GetMaxIdx(node.Value);

                // GetMaxIdx returns -1 when no entry exceeds Single.MinValue, as with an empty
                // Value. Such a tree casts no vote but still counts in the divisor.
                if (bestClass >= 0)
                {
                    probSum[bestClass]++;
                }
            }

            //Compute the probabilities as the average of each votes
            for (int i = 0; i < probSum.Length; i++)
            {
                // Probabilities are hard vote shares. Example: with 5 trees and 3 voting for class
                // 1, probSum[1] = 0.6.
                probSum[i] = probSum[i] / n_trees;
            }
            return probSum;
        }

        /// <summary>
        /// Predicts the specified vector for regressors
        /// </summary>
        /// <returns>The output regressed value.</returns>
        /// <param name="listVectors">Set of extracted features.</param>
        public float[] PredictRegression(List<float[]> listVectors)
        {
            if (!IsRegressor)
                throw new InvalidOperationException("Can't predict regression on Random Forest Classifier");

            int n_trees = TreeList.Count;
            int total_vectors = listVectors.Count;
            // One averaged output is produced per input vector, and each leaf contributes only
            // Value[0].
            float[] aggregatedSum = new float[total_vectors];

            //Sum predicted value for all trees
            for (int ivectors = 0; ivectors < total_vectors; ivectors++)
            {
                float sum = 0;
                for (int t = 0; t < n_trees; t++)
                {
                    TreeNode node = TreeList[t];
                    //Get the best fit path
                    while (node.Feature >= 0)
                    {
                        if (Convert.ToDouble(listVectors[ivectors][node.Feature]) <= node.Threshold)
                        {
                            node = node.Children[0];
                        }
                        else
                        {
                            node = node.Children[1];
                        }
                    }
                    //Get the regression value
                    float regressValue = node.Value[0];

                    sum += regressValue;
                }
                //Get the average of all values
                aggregatedSum[ivectors] = sum / n_trees;
            }

            return aggregatedSum;
        }

        /// <summary>
        /// Return the array index of the maximum value
        /// </summary>
        /// <param name="array">Array.</param>
        public int GetMaxIdx(float[] array)
        {
            // Returns -1 for an empty array. Ties keep the lowest index.
            int bestClass = -1;
            float max = Single.MinValue;
            for (int ii = array.Length, i = 0; i < ii; i++)
            {
                if (array[i] > max)
                {
                    max = array[i];
                    bestClass = i;
                }
            }

            return bestClass;
        }
    }
}
