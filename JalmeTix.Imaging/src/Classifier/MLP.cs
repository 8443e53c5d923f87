using System;
using Newtonsoft.Json;

namespace JalmeTix.Imaging.Classifier
{
    /// <summary>
    /// Class for multi-layer perceptron (MLP) serialised models.
    /// </summary>
    public class MLP : ClassifierBase
    {
        /// <summary>
        /// Predictions write into Model.Network, so calls on one instance must not overlap.
        /// </summary>
        private MLPModel Model;

        public MLP(String jsonString)
        {
            Model = JsonConvert.DeserializeObject<MLPModel>(jsonString);
            //Create network internal structure
            Model.Network = new float[Model.Layers.Length + 1][];
            for (int i = 0, ei = Model.Layers.Length; i < ei; i++)
                Model.Network[i + 1] = new float[Model.Layers[i]];

            // Unknown names fall back to IDENTITY. A missing string throws on ToUpper, so both
            // activation keys must be present.
            Model.HiddenActivation = GetActivation(Model.HiddenActivationString);
            Model.OutputActivation = GetActivation(Model.OutputActivationString);

            // Without labels, output unit i is named by its index: "0", "1", and so on.
            if (Model.Labels == null)
            {
                Model.Labels = new string[Model.Network[Model.Network.Length - 1].Length];
                for (int i = 0; i < Model.Network[Model.Network.Length - 1].Length; i++)
                {
                    Model.Labels[i] = i.ToString();
                }
            }
        }

        /// <summary>
        /// Predict the specified instance.
        /// </summary>
        /// <returns>The predict.</returns>
        /// <param name="feat">Set of extracted features.</param>
        public override string Predict(float[] feat)
        {
            // The result is left in the last Network layer and stays there until the next call.
            Forward(feat);
            return GetPredictedClass();
        }

        /// <summary>
        /// Predicted class and probabilities.
        /// </summary>
        /// <returns>Tuple with predicted class name and array of probabilities</returns>
        /// <param name="features">Array of input features.</param>
        /// <param name="computeProbabilities">If set to <c>true</c> compute probabilities.</param>
        public override Tuple<string, float[]> Predict(float[] features, bool computeProbabilities = true)
        {
            Forward(features);
            var predictedClass = GetPredictedClass();

            if (computeProbabilities)
            {
                var probabilities = GetProbabilities();
                return Tuple.Create(predictedClass, probabilities);
            }
            else
            {
                return Tuple.Create<string, float[]>(predictedClass, null);
            }
        }

        public override float[] PredictProbability(float[] features)
        {
            Forward(features);
            return GetProbabilities();
        }

        /// <summary>
        /// Gets the predicted class.
        /// </summary>
        /// <returns>The predicted class.</returns>
        private String GetPredictedClass()
        {
            //If it is a binary classifier
            if (Model.Network[Model.Network.Length - 1].Length == 1)
            {
                // A single output unit is treated as a score for Labels[1]. Above 0.5 picks it,
                // and exactly 0.5 picks Labels[0].
                if (Model.Network[Model.Network.Length - 1][0] > 0.5)
                    return Model.Labels[1];
                else
                    return Model.Labels[0];
            }

            var max_idx = 0;

            for (int i = 0, ei = Model.Network[Model.Network.Length - 1].Length; i < ei; i++)
            {
                // Strict > keeps the first index on ties. Example: {0.2, 0.4, 0.4} gives index 1.
                max_idx = Model.Network[Model.Network.Length - 1][i] > Model.Network[Model.Network.Length - 1][max_idx] ? i : max_idx;
            }

            return Model.Labels[max_idx];
        }

        /// <summary>
        /// Gets the probabilities.
        /// </summary>
        /// <returns>The probabilities.</returns>
        private float[] GetProbabilities()
        {

            //If is a binary classifier it ouput is the positive class probability
            if (Model.Network[Model.Network.Length - 1].Length == 1)
            {
                // Element 1 is the raw output unit and element 0 is its complement.
                float posProb = Model.Network[Model.Network.Length - 1][0];
                return new float[] { 1 - posProb, posProb };
            }
            else
            {
                // This is the network's own buffer, not a copy. The next Forward overwrites it in
                // place.
                return Model.Network[Model.Network.Length - 1];
            }
        }

        /// <summary>
        /// Gets the activation function based on the string passed by parameter.
        /// </summary>
        /// <returns>The activation.</returns>
        /// <param name="activationString">Activation string.</param>
        private MLPModel.MLPActivation GetActivation(String activationString)
        {
            // Matching is case-insensitive. Any other value yields IDENTITY.
            activationString = activationString.ToUpper();
            switch (activationString)
            {
                case "LOGISTIC":
                    return MLPModel.MLPActivation.LOGISTIC;
                case "IDENTITY":
                    return MLPModel.MLPActivation.IDENTITY;
                case "RELU":
                    return MLPModel.MLPActivation.RELU;
                case "TANH":
                    return MLPModel.MLPActivation.TANH;
                case "SOFTMAX":
                    return MLPModel.MLPActivation.SOFTMAX;
                default:
                    return MLPModel.MLPActivation.IDENTITY;

            }
        }

        /// <summary>
        /// Executes the activation function on the vector received as argument
        /// </summary>
        /// <returns>The computed vector.</returns>
        /// <param name="activation">Activation.</param>
        /// <param name="v">The array of floats to process.</param>
        private float[] Compute(MLPModel.MLPActivation activation, float[] v)
        {
            // The vector is changed in place, and the same array is returned.
            var len = v.Length;
            switch (activation)
            {
                case MLPModel.MLPActivation.LOGISTIC:
                    for (int ii = 0, eii = len; ii < eii; ii++)
                    {
                        v[ii] = 1.0f / (1.0f + (float)Math.Exp(-v[ii]));
                    }
                    break;
                case MLPModel.MLPActivation.RELU:
                    for (int ii = 0, eii = len; ii < eii; ii++)
                    {
                        v[ii] = Math.Max(0.0f, v[ii]);
                    }
                    break;
                case MLPModel.MLPActivation.TANH:
                    for (int ii = 0, eii = len; ii < eii; ii++)
                    {
                        v[ii] = (float)Math.Tanh(v[ii]);
                    }
                    break;
                case MLPModel.MLPActivation.SOFTMAX:
                    //Find max value across vector
                    float max = float.NegativeInfinity;
                    foreach (var value in v)
                        if (value > max)
                            max = value;

                    //Calculate exponentials
                    for (int ii = 0, eii = len; ii < eii; ii++)
                    {
                        v[ii] = (float)Math.Exp(v[ii] - max);
                    }

                    //Sum all exponentials
                    float sum = 0.0f;
                    foreach (var value in v)
                        sum += value;

                    //Normalise output by sum
                    for (int ii = 0, eii = len; ii < eii; ii++)
                    {
                        v[ii] = v[ii] / sum;
                    }
                    break;
                case MLPModel.MLPActivation.IDENTITY:
                default:
                    //Just return inputs
                    break;
            }

            return v;
        }

        /// <summary>
        /// This function computes a forward pass on the neural network created by the constructor.
        /// </summary>
        /// <param name="feat">Extracted feature vector (input).</param>
        private void Forward(float[] feat)
        {
            //Write input features to the network
            Model.Network[0] = feat;

            //Here is the core of the computation
            for (int layer = 0; layer < Model.Network.Length - 1; layer++)
            {
                // The input count comes from feat.Length, so Weights[0] needs one row per feature.
                // Weights[layer] is indexed [input][output].
                for (int out_idx = 0; out_idx < Model.Network[layer + 1].Length; out_idx++)
                {
                    // Each neuron starts at its bias and then adds the weighted inputs: out = b +
                    // Σ in·w. The previous call's value is discarded.
                    Model.Network[layer + 1][out_idx] = Model.Bias[layer][out_idx];
                    //Accumulate the weighted inputs
                    for (int input_idx = 0; input_idx < Model.Network[layer].Length; input_idx++)
                    {
                        Model.Network[layer + 1][out_idx] += Model.Network[layer][input_idx] * Model.Weights[layer][input_idx][out_idx];
                    }
                }

                //Apply the activation function (apart from input layer and output layer)
                if (layer + 1 < Model.Network.Length - 1)
                    Model.Network[layer + 1] = Compute(Model.HiddenActivation, Model.Network[layer + 1]);
            }
            //Apply last layer
            Model.Network[Model.Network.Length - 1] = Compute(Model.OutputActivation, Model.Network[Model.Network.Length - 1]);
        }
    }
}
