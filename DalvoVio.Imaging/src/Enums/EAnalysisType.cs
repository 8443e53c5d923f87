namespace DalvoVio.Imaging.Enums
{
    /// <summary>
    /// How the analysis agent measures the strips of a frame: WIN32 extracts and scores each
    /// strip's profile.
    /// </summary>
    public enum EAnalysisType
    {
        WIN32
    }
}
