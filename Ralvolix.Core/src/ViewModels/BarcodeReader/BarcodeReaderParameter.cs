using System.Collections.Generic;

namespace Ralvolix.Core.ViewModels.BarcodeReader
{
    /// <summary>
    /// The codes the reader accepts, and a pattern that a read code must not match.
    /// </summary>
    public class BarcodeReaderParameter
    {
        public List<string> ValidStrings { get; set; }
        public string ValidationRegex { get; set; }
    }
}
