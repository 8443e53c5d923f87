/*
 * Holds the output of one analysis: collected frames, measured strips, two status flags, an
 * annotated full image as Base64 and any barcode read. The lists are not initialized, so they stay
 * null until assigned.
 */
using System.Collections.Generic;

namespace DalvoVio.Imaging.Models
{
    public class AnalysisModel
    {
        public List<CollectionData> CollectionData { get; set; }
        public List<TestStrip> TestStrips { get; set; }
        public bool IsAnalysisOk { get; set; }
        public bool IsCollectionDone { get; set; }

        // Resulting image with data boxes and lines drawn
        public string FullImageBase64 { get; set; }

        // Barcode Data
        public byte[] RawBarcode { get; set; }
        public string BarcodeText { get; set; }
    }
}
