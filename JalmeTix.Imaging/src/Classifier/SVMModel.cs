/*
 * Holds a deserialised support vector model for SVM: support vectors grouped by class, their
 * coefficients, pairwise intercepts, per-pair sigmoid parameters for probabilities, and kernel
 * settings.
 */
using System;
using Newtonsoft.Json;

namespace JalmeTix.Imaging.Classifier
{
    public class SVMModel
    {
        public enum KernelType
        {
            LINEAR,
            POLY,
            RBF,
            SIGMOID
        }

        [JsonProperty(PropertyName = "version")]
        public string Version { get; set; }

        [JsonProperty(PropertyName = "nClasses")]
        public int NClasses { get; set; }

        [JsonProperty(PropertyName = "nRows")]
        public int NRows { get; set; }

        [JsonProperty(PropertyName = "vectors")]
        public float[][] Vectors { get; set; }

        [JsonProperty(PropertyName = "coefficients")]
        public float[][] Coefficients { get; set; }

        [JsonProperty(PropertyName = "intercepts")]
        public float[] Intercepts { get; set; }

        [JsonProperty(PropertyName = "probA")]
        public float[] ProbA { get; set; }

        [JsonProperty(PropertyName = "probB")]
        public float[] ProbB { get; set; }

        /// <summary>
        /// Number of support vectors per class. SVM turns these into contiguous index ranges into
        /// Vectors, so they must sum to Vectors.Length.
        /// </summary>
        [JsonProperty(PropertyName = "weights")]
        public int[] Weights { get; set; }

        [JsonProperty(PropertyName = "kernel")]
        public string KernelName { get; set; }

        public KernelType Kernel { get; set; }


        [JsonProperty(PropertyName = "gamma")]
        public float Gamma { get; set; }
        /// <summary>
        /// Coef0 and Degree carry no JsonProperty name, so Newtonsoft.Json binds them by property
        /// name. Degree is used only by POLY; Coef0 is used by POLY and SIGMOID.
        /// </summary>
        public float Coef0 { get; set; }
        public float Degree { get; set; }

        public String[] Labels { get; set; }

        public SVMModel()
        {
        }

    }
}
