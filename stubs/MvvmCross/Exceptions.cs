// Stand-in for MvvmCross (not served): exceptions.
using System;

namespace MvvmCross.Exceptions
{
    public class MvxIoCResolveException : Exception
    {
        public MvxIoCResolveException(string message) : base(message)
        {
        }
    }

    public class MvxException : Exception
    {
        public MvxException(Exception innerException, string message) : base(message, innerException)
        {
        }
    }

    public static class MvxExceptionExtensions
    {
        /// <summary>Wraps the exception in one whose message is the formatted text.</summary>
        public static Exception MvxWrap(this Exception exception, string messageFormat, params object[] formatArguments)
        {
            return new MvxException(exception, string.Format(messageFormat, formatArguments));
        }
    }
}
