/*
 * Loads a point model and a tree classifier from JSON text through PMFLoader. It checks the parsed
 * fields and the classifier's outputs, both for the layout with a header and for a bare array of
 * trees.
 */
using JalmeTix.Imaging.PointModel;
using Xunit;

namespace JalmeTix.Imaging.Tests
{
    public class PointModelLoadingTests
    {
        /// <summary>
        /// Each entry under points pairs a position with its normal, which is how the assertions on
        /// the third entry read them.
        /// </summary>
        private const string PointModelJson = @"{
            ""version"": ""2.1"", ""initial_h_factor"": 7,
            ""control_line"": [[10, 20], [30, 20]],
            ""points"": [ [[0, 0], [0, -1]], [[100, 0], [1, 0]], [[100, 40], [0, 1]] ],
            ""strip_info"": [ { ""Name"": ""strip"", ""StripCorners"": [[10, 5], [90, 5], [90, 35], [10, 35]],
                               ""SamplesRows"": 4, ""SamplesCols"": 40 } ]
        }";

        // Two trees over a 3-point inlier vector: [0] splits on feature 0, [1] on feature 2.
        private const string ClassifierJson = @"{
            ""version"": ""1"", ""classes"": ""nofit,fit"",
            ""estimators"": [
              { ""Feature"": 0, ""Threshold"": 0.5, ""Value"": [5, 5], ""Children"": [
                  { ""Feature"": -2, ""Value"": [5, 0] }, { ""Feature"": -2, ""Value"": [0, 5] } ] },
              { ""Feature"": 2, ""Threshold"": 0.5, ""Value"": [5, 5], ""Children"": [
                  { ""Feature"": -2, ""Value"": [4, 1] }, { ""Feature"": -2, ""Value"": [1, 4] } ] } ]
        }";

        [Fact]
        public void LoadedModelAndClassifierRateAnInlierVector()
        {
            var model = PMFLoader.LoadPointModelFile(PointModelJson);
            var clf = PMFLoader.LoadClassifierFile(ClassifierJson);

            Assert.Equal("2.1", model.Version);
            Assert.Equal(5f, model.InitialHFactor);
            Assert.Equal(3, model.PointCollection.Count);
            Assert.Equal(new[] { 100f, 40f }, model.PointCollection[2].Point);
            Assert.Equal(new[] { 0f, 1f }, model.PointCollection[2].Normal);
            Assert.Equal("strip", model.StripInfoCollection[0].Name);

            // The expected values match one vote per tree for its leaf's larger count, with the
            // votes shared out evenly. For example, [0, 1, 0] goes left in both trees, to [5, 0]
            // and [4, 1]: two votes for nofit, giving [1, 0]. The vector [1, 1, 0] splits the
            // trees one each, giving [0.5, 0.5].
            Assert.Equal(new[] { 1f, 0f }, clf.PredictProbability(new[] { 0f, 1f, 0f }));
            Assert.Equal(new[] { 0.5f, 0.5f }, clf.PredictProbability(new[] { 1f, 1f, 0f }));
            Assert.Equal(new[] { 0f, 1f }, clf.PredictProbability(new[] { 1f, 1f, 1f }));
            // Both trees send this vector right, and the winning index names the second class in
            // the list, fit.
            Assert.Equal("fit", clf.Predict(new[] { 1f, 0f, 1f }));
        }

        [Fact]
        public void ArrayLayoutWithoutHeaderReadsEveryElementAsATree()
        {
            var clf = PMFLoader.LoadClassifierFile(@"[ { ""Feature"": -2, ""Value"": [1, 3] }, { ""Feature"": -2, ""Value"": [2, 0] } ]");

            Assert.Equal(2, clf.TreeList.Count);
            // Leaves read no feature, so an empty vector is enough. Leaf [1, 3] votes for class 1
            // and leaf [2, 0] for class 0.
            Assert.Equal(new[] { 0.5f, 0.5f }, clf.PredictProbability(new float[0]));
        }
    }
}
