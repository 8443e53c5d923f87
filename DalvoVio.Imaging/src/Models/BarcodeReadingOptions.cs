/*
 * Holds the settings for reading a barcode: the area as a list of float arrays and the sampling as
 * an int array.
 */
using System.Collections.Generic;

namespace DalvoVio.Imaging.Models
{
    public class BarcodeReadingOptions
    {
        public List<float[]> BarcodeArea { get; set; }
        public int[] BarcodeSampling { get; set; }
    }
}
