/*
 * Calls user32's ShowWindow and SetForegroundWindow for WPF windows by first resolving each Window
 * to its native handle.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace Evdeza.WPF.Common.Helpers
{
    public static class ExternalMethodsHelper
    {
        /// <summary>
        /// ShowWindowMode is marshalled as its int value, matching the Win32 show-command
        /// constants.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "ShowWindow")]
        public static extern bool ShowWindow(IntPtr pWindowHandle, ShowWindowMode pMode);

        [DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
        public static extern bool SetForegroundWindow(IntPtr pWindowHandle);

        private static IntPtr GetWindowHandle(Window pWindow)
        {
            // WindowInteropHelper returns IntPtr.Zero until the window's native handle exists, so
            // these wrappers are meant for windows already shown.
            return new WindowInteropHelper(pWindow).Handle;
        }

        public static bool ShowWindow(Window pWindow, ShowWindowMode pMode)
        {
            var hWnd = GetWindowHandle(pWindow);
            return ShowWindow(hWnd, pMode);
        }

        public static bool SetForegroundWindow(Window pWindow)
        {
            var hWnd = GetWindowHandle(pWindow);
            return SetForegroundWindow(hWnd);
        }

        /// <summary>
        /// Values mirror the Win32 show commands; ShowMaximized and Maximize share 3, so either
        /// name sends the same command.
        /// </summary>
        public enum ShowWindowMode : int
        {
            Hide = 0,
            ShowNormal = 1,
            ShowMinimized = 2,
            ShowMaximized = 3,
            Maximize = 3,
            ShowNormalNoActivate = 4,
            Show = 5,
            Minimize = 6,
            ShowMinNoActivate = 7,
            ShowNoActivate = 8,
            Restore = 9,
            ShowDefault = 10,
            ForceMinimized = 11
        }
    }
}
