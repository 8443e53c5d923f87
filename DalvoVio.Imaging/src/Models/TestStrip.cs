/*
 * Holds one strip's measurement: its T lines, one CLine, the profile and baseline as float arrays
 * and a Base64 strip image.
 */
using System.Collections.Generic;

namespace DalvoVio.Imaging.Models
{
    public class TestStrip
    {
        public List<TLine> Lines { get; set; }
        public CLine CLine { get; set; }
        public float[] Profile { get; set; }
        public float[] Baseline { get; set; }
        public string StripImageBase64 { get; set; }
    }
}
