using System;

namespace JalmeTix.Imaging.CoreException
{
    /// <summary>
    ///     Thrown when an internal error occurs in the Evrimex Imaging library
    /// </summary>
    public class EvrimexCoreException : Exception
    {
        /// <summary>
        ///     Exception constructor with a message
        /// </summary>
        /// <param name="message"></param>
        public EvrimexCoreException(string message) :
            base(message)
        {
        }
    }
}
