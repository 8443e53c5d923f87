using Xamarin.Forms;

namespace Ralvolix.UI.Extensions
{
    public static class EntryExtensions
    {
        /// <summary>
        /// Marks the entry as holding private text: the keyboard neither suggests nor learns what
        /// is typed.
        /// </summary>
        public static void SetSenstiveContent(this Entry entry)
        {
            if (entry == null)
                return;

            entry.IsTextPredictionEnabled = false;
            entry.IsSpellCheckEnabled = false;
        }
    }
}
