namespace Ralvolix.Core.Enums
{
    /// <summary>
    /// Why a scanned batch was refused. The names are also the text keys of the error screen.
    /// </summary>
    public enum BatchEnum
    {
        Expired = 0,

        /// <summary>
        /// The batch is for another product than the selected test.
        /// </summary>
        Mismatch = 1,

        /// <summary>
        /// No known batch matches the scanned code.
        /// </summary>
        Invalid = 2
    }
}
