/*
 * Names a region and lists its StripInfo areas, a list the constructor starts empty.
 */
using System.Collections.Generic;

namespace JalmeTix.Imaging.PointModel
{
    public class DigitInfo
    {
        public string RegionName;
        public List<StripInfo> RegionAreas;

        public DigitInfo()
        {
            RegionAreas = new List<StripInfo>();
        }
    }
}
