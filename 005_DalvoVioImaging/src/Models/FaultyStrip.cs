namespace DalvoVio.Imaging.Models
{
    /// <summary>
    /// Per-strip status reported through IAnalysisAgent.FaultyStrips.
    /// </summary>
    public enum FaultyStrip
    {
        Danger,
        Done,
        Clear
    }
}
