/*
 * Wraps a list of TestType definitions under a single Tests property.
 */
using System.Collections.Generic;

namespace DalvoVio.Imaging.Models
{
    public class MultiTestJsonDataModel
    {
        public List<TestType> Tests { get; set; }
    }
}
