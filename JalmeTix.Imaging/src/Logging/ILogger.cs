namespace JalmeTix.Imaging.Logging
{
    /// <summary>
    /// Log sink of the imaging library: can be file, console or other.
    /// </summary>
    public interface ILogger
    {
        void Log(string classname, string message);
    }
}
