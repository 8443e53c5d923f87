namespace JalmeTix.Imaging.Analysis
{
    public class GaussianFitResult
    {
        /// <summary>
        /// Parameters of the found gaussian
        /// </summary>
        public double[] Parameters { get; set; }

        /// <summary>
        /// Coefficient of determination
        /// </summary>
        public float RSquared { get; set; }

        /// <summary>
        /// Default constructor
        /// </summary>
        public GaussianFitResult()
        {
            // Null Parameters and NaN RSquared mean no fit has been stored, so check them before
            // reading.
            Parameters = null;
            RSquared = float.NaN;
        }
    }
}
