using JalmeTix.Imaging.Classifier;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace JalmeTix.Imaging.PointModel
{
    /// <summary>
    /// PMFLoader is defined as a class which contains a collection of
    /// static methods to load the files necessary to the applying of classifier
    /// and image processing methodological.The PMF static class is responsible
    /// for load the PMF(Point Model File) and CLF(Classifier File) files.
    /// </summary>
    public static class PMFLoader
    {
        /// <summary>
        /// Loads the PMF content from the given json string.
        /// The method parses the json and reads the individual attributes of the PMF.
        /// Finally, method returns a PMF type object.
        /// </summary>
        /// <param name="jsonString"> Given PMF file as a string.</param>
        /// <returns>
        /// Returns PFM object that contains all fields defined in a PMF file.
        /// See Model entity
        /// </returns>
        public static Model LoadPointModelFile(string jsonString)
        {
            Model model = new Model();

            JObject jsonModel = JObject.Parse(jsonString);

            String version = (string)jsonModel["version"];
            float initialHFactor = 1.5f;

            // An empty version string is stored as null, the same as a missing one.
            if (version != null && version.Length == 0)
                version = null;

            // A missing or non-positive value keeps the 1.5 default. InitialHFactor also caps the
            // value at 5.
            if (jsonModel["initial_h_factor"] != null && (float)jsonModel["initial_h_factor"] > 0)
                initialHFactor = (float)jsonModel["initial_h_factor"];

            // "control_line" and "points" are required; if either is missing, the lines below
            // throw.
            JArray controlPoints = (JArray)jsonModel["control_line"];
            JArray points = (JArray)jsonModel["points"];
            
            model.Version = version;
            model.InitialHFactor = initialHFactor;
            model.ControlLine = controlPoints.ToObject<List<int[]>>();

            for (int i = 0; i < points.Count; i++)
            {
                PointInfo pointInfo = new PointInfo();

                pointInfo.Point = points[i][0].ToObject<float[]>();
                pointInfo.Normal = points[i][1].ToObject<float[]>();

                model.PointCollection.Add(pointInfo);
            }

            // The strip, svt and char sections are optional. When absent, their collections stay
            // empty.
            var stripInfos = (JArray)jsonModel["strip_info"];
            if (stripInfos != null)
            {
                for (int i = 0; i < stripInfos.Count; i++)
                {
                    StripInfo si = stripInfos[i].ToObject<StripInfo>();
                    model.StripInfoCollection.Add(si);
                }
            }

            var svtInfos = (JArray)jsonModel["svt_info"];
            if (svtInfos != null)
            {
                for (int i = 0; i < svtInfos.Count; i++)
                {
                    StripInfo si = svtInfos[i].ToObject<StripInfo>();
                    model.SvtInfoCollection.Add(si);
                }
            }

            var charInfos = (JObject)jsonModel["char_info"];
            if (charInfos != null)
            {
                // Keys are read in document order, so DigitCollection keeps the JSON order of
                // "char_info".
                IList<string> charInfosKeys = charInfos.Properties().Select(p => p.Name).ToList();

                for (int key = 0; key < charInfosKeys.Count; key++)
                {
                    var component = charInfosKeys[key];
                    var strips  = charInfos[component].ToObject<List<StripInfo>>();
                    model.DigitCollection.Add(new DigitInfo { RegionAreas = strips, RegionName = component});
                }
            }
            
            return model;
        }

        /// <summary>
        /// Loads the CLF content from the given json string.
        /// The method parses the json and reads
        /// the individual attributes of the CLF.
        /// Finally, method returns a ForestClassifier typed object.
        /// </summary>
        /// <param name="jsonClfFile"> Given CLF file as a string.</param>
        /// <returns>
        /// Returns ForestClassifier typed object that contains 
        /// all fields defined in a CLF file.
        /// See Model ForestClassifier
        /// </returns>

        public static ForestClassifier LoadClassifierFile(string jsonClfFile)
        {
            ForestClassifier forestClassifier = new ForestClassifier();
            JToken clfToken = JToken.Parse(jsonClfFile);

            // Two layouts are accepted: an array whose element 0 is the header and whose element 1
            // holds the trees, or an object whose trees are under "estimators".
            var firstToken = clfToken is JArray ? clfToken[0] : clfToken;
            var estimatorsToken = clfToken is JArray ? (clfToken.Count() > 1 ? clfToken[1] : null) : clfToken["estimators"];
            var estimatorsTokenAll = clfToken is JArray ? clfToken : clfToken["estimators"];

            var version = clfToken is JObject && clfToken["version"] != null ? (string)clfToken["version"] : null;
            // The type is decided by the header: "classes" makes it a classifier, otherwise
            // "regressor" makes it a regressor, otherwise the whole array or "estimators" token is
            // read as trees.
            bool isClassifier = firstToken["classes"] != null;
            bool isRegressor = firstToken["regressor"] != null;

            forestClassifier.Version = version;
            forestClassifier.IsRegressor = isRegressor;

            if (isClassifier)
            {
                // Class names arrive as one comma-separated string, e.g. "neg,pos" gives two
                // classes.
                forestClassifier.Classes = firstToken["classes"].ToString().Split(',');
                forestClassifier.TreeList = estimatorsToken.ToObject<List<TreeNode>>();
            }
            else if (isRegressor)
            {
                forestClassifier.TreeList = estimatorsToken.ToObject<List<TreeNode>>();
            }
            else 
            {
                // In array form with neither key, every element, including element 0, is read as a
                // tree.
                forestClassifier.TreeList = estimatorsTokenAll.ToObject<List<TreeNode>>();
            }

            return forestClassifier;
        }
    }
}
