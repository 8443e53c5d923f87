/*
 * Maps a JSON record of feature rows, predicted and ground-truth integer labels, and per-row
 * probability vectors onto arrays through Newtonsoft.Json key names. No lengths are checked
 * against each other.
 */
using Newtonsoft.Json;

namespace JalmeTix.Imaging.Classifier
{
    public class Dataset
    {
        //Input features
        [JsonProperty(PropertyName = "features")]
        public float[][] X { get; set; }

        //Dataset
        [JsonProperty(PropertyName = "predictions")]
        public int[] Prediction { get; set; }

        [JsonProperty(PropertyName = "ground_truth")]
        public int[] GroundTruth { get; set; }

        //Dataset
        [JsonProperty(PropertyName = "probabilities")]
        public float[][] Probabilities { get; set; }

        public Dataset()
        {
        }
    }
}
