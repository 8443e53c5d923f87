// Stand-in for Xamarin.Essentials (not usable off Android): the email composer writes to the device log
// the message it would open.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class EmailAttachment
    {
        public EmailAttachment(string fullPath)
        {
            FullPath = fullPath;
        }

        internal string FullPath { get; }
    }

    public class EmailMessage
    {
        public string Subject { get; set; }

        public string Body { get; set; }

        public List<string> To { get; set; }

        public List<EmailAttachment> Attachments { get; set; }
    }

    public static class Email
    {
        public static Task ComposeAsync(EmailMessage message)
        {
            var to = message?.To == null ? string.Empty : string.Join(", ", message.To);
            var attachments = message?.Attachments == null
                ? string.Empty
                : string.Join(", ", message.Attachments.Select(a => a?.FullPath));
            // Only writes the message to the log and completes at once, whereas Xamarin.Essentials
            // opens the device's email composer.
            DeviceLog.Write("Email", "would compose to [" + to + "], subject \"" + message?.Subject +
                                     "\", attachments [" + attachments + "], body: " + message?.Body);
            return Task.CompletedTask;
        }
    }
}
