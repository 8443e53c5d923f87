namespace DalvoVio.Imaging.Models
{
    /// <summary>
    /// Per-strip status reported through IAnalysisAgent.FaultyStrips. The analysis agent, the
    /// detector and the overlay name the same three states differently; a new strip is Clear.
    /// </summary>
    public enum FaultyStrip
    {
        Danger = 1,
        Done = 2,
        Clear = 0,

        Faulty = Danger,
        OutOfRange = Danger,
        NotFaulty = Done,
        Measured = Done,
        Ignored = Done,
        Unknown = Clear
    }
}
