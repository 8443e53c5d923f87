// Stand-in for Xamarin.Essentials (not usable off Android): the exception for a feature the device lacks.
using System;

namespace Xamarin.Essentials
{
    public class FeatureNotSupportedException : NotSupportedException
    {
        public FeatureNotSupportedException()
        {
        }

        public FeatureNotSupportedException(string message) : base(message)
        {
        }

        public FeatureNotSupportedException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
