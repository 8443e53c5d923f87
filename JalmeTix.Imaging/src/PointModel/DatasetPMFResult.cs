/*
 * Pairs an image name with its EResultPMF result value.
 */
namespace JalmeTix.Imaging.PointModel
{
    public class DatasetPMFResult
    {
        public string ImageName { get; set; }
        public EResultPMF ResultPMF { get; set; }
    }
}
