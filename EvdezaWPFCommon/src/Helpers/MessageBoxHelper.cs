/*
 * Wraps MessageBox.Show with presets for information, warning, error and yes/no prompts, each
 * optionally owned by a window.
 */
using System.Windows;

namespace Evdeza.WPF.Common.Helpers
{
    public static class MessageBoxHelper
    {
        /// <summary>
        /// The helpers take caption before message, the reverse of MessageBox.Show, so arguments
        /// are swapped when forwarded.
        /// </summary>
        public static MessageBoxResult ShowInformation(string pCaption, string pMessage, Window pOwner = null)
        {
            // With an owner the box is modal to that window; without one it is unowned.
            if (pOwner != null) return MessageBox.Show(pOwner, pMessage, pCaption, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            return MessageBox.Show(pMessage, pCaption, MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        public static MessageBoxResult ShowWarning(string pCaption, string pMessage, Window pOwner = null)
        {
            // Exclamation and Hand are the same enum values as Warning and Error.
            if (pOwner != null) return MessageBox.Show(pOwner, pMessage, pCaption, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            return MessageBox.Show(pMessage, pCaption, MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }

        public static MessageBoxResult ShowError(string pCaption, string pMessage, Window pOwner = null)
        {
            if (pOwner != null) return MessageBox.Show(pOwner, pMessage, pCaption, MessageBoxButton.OK, MessageBoxImage.Hand);
            return MessageBox.Show(pMessage, pCaption, MessageBoxButton.OK, MessageBoxImage.Hand);
        }

        public static MessageBoxResult ShowYesNo(string pCaption, string pMessage, Window pOwner = null, MessageBoxImage pImage = MessageBoxImage.Question)
        {
            // With YesNo buttons the result is Yes or No; the icon defaults to Question but can be
            // overridden.
            if (pOwner != null) return MessageBox.Show(pOwner, pMessage, pCaption, MessageBoxButton.YesNo, pImage);
            return MessageBox.Show(pMessage, pCaption, MessageBoxButton.YesNo, pImage);
        }
    }
}
