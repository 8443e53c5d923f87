/*
 * Holds a notification identifier in two platform forms: a Guid for iOS and an int for Android.
 */
using System;

namespace Ralvolix.Core.Services
{
    public class SOLTENORNotificationToken
    {
        public Guid IosIdentifier { get; set; }

        public int AndroidIdentifier { get; set; }
    }
}
