/*
 * A decision tree node walked by ForestClassifier. A negative Feature marks a leaf holding Value;
 * otherwise values at or below Threshold go to Children[0] and the rest to Children[1].
 */
using System;
namespace JalmeTix.Imaging.Classifier
{
    public class TreeNode
    {
        public TreeNode()
        {
        }

        public float Error { get; set; }
        public int Samples { get; set; }
        public int Feature { get; set; }
        public float Threshold { get; set; }
        public float[] Value { get; set; }
        public String Label { get; set; }
        public String Type { get; set; }
        public TreeNode[] Children { get; set; }
    }
}
