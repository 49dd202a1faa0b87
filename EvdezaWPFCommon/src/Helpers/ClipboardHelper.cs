/*
 * Provides a copy-to-clipboard command for string parameters, with a shared instance and a factory
 * for separate ones.
 */
using System.Windows;
using Evdeza.WPF.Common.Commands;

namespace Evdeza.WPF.Common.Helpers
{
    public static class ClipboardHelper
    {
        /// <summary>
        /// One static instance shared by every binding that uses it; GetNewCopyCommand builds
        /// independent ones.
        /// </summary>
        public static Command<string> CopyCommand { get; } = GetNewCopyCommand();

        public static Command<string> GetNewCopyCommand()
        {
            return new Command<string>(SetText, CanSetText);
        }

        public static bool CanSetText(string pText)
        {
            // Null or empty text disables the command.
            return !string.IsNullOrEmpty(pText);
        }

        public static void SetText(string pText)
        {
            // Any exception from the clipboard is swallowed, so a failed copy has no visible
            // effect.
            try
            {
                Clipboard.SetText(pText);
            }
            catch
            {
            }
        }
    }
}
