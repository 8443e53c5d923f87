using System;
using Newtonsoft.Json;

namespace JalmeTix.Imaging.Classifier
{
    /// <summary>
    /// Network, HiddenActivation and OutputActivation are runtime state. The MLP constructor
    /// overwrites them after loading.
    /// </summary>
    public class MLPModel
    {
        public MLPModel()
        {
        }

        public enum MLPActivation
        {
            IDENTITY,
            LOGISTIC,
            RELU,
            TANH,
            SOFTMAX
        };
        [JsonProperty(PropertyName = "version")]
        public string Version { get; set; }
        //Hidden activation
        //0->identity 1->logistic 2->relu 3->tanh 4-> softmax
        [JsonProperty(PropertyName = "hidden_activation")]
        public string HiddenActivationString { get; set; }
        /// <summary>
        /// A value read from "hidden" or "output" is replaced by the MLP constructor from the
        /// activation strings.
        /// </summary>
        [JsonProperty(PropertyName = "hidden")]
        public MLPModel.MLPActivation HiddenActivation { get; set; }
        [JsonProperty(PropertyName = "output_activation")]
        public string OutputActivationString { get; set; }
        [JsonProperty(PropertyName = "output")]
        public MLPModel.MLPActivation OutputActivation { get; set; }
        [JsonProperty(PropertyName = "weights")]
        public float[][][] Weights { get; set; }
        public float[][] Network { get; set; }
        /// <summary>
        /// Bias[l] holds one entry per neuron of layer l+1. Weights[l] is laid out
        /// [inputs][neurons].
        /// </summary>
        [JsonProperty(PropertyName = "bias")]
        public float[][] Bias { get; set; }
        //Layers arrangement (b_{1}, ..., b_{n}) where  b_{i} is the number of neurons for the i-th layer
        //Last layer depends on the number of classes
        [JsonProperty(PropertyName = "layers")]
        public int[] Layers { get; set; }

        /// <summary>
        /// With no attribute, this is matched by property name. When absent, the MLP constructor
        /// numbers the outputs.
        /// </summary>
        public string[] Labels { get; set; }
    }
}
