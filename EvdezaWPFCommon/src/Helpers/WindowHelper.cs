/*
 * Positions a WPF window relative to the current mouse cursor, with separate horizontal and
 * vertical anchors choosing which point of the window lands on it.
 */
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media;

namespace Evdeza.WPF.Common.Helpers
{
    public static class WindowHelper
    {
        public enum HorizontalAnchor
        {
            /// <summary>
            /// None on either axis leaves that coordinate unchanged.
            /// </summary>
            Middle,
            Left,
            Right,
            None
        }

        public enum VerticalAnchor
        {
            Center,
            Top,
            Bottom,
            None
        }
        
        public static void MoveOnMousePosition(Window pWindow, HorizontalAnchor pHorizontalAnchor = HorizontalAnchor.Middle, VerticalAnchor pVerticalAnchor = VerticalAnchor.Center)
        {
            // The window must already have a presentation source, meaning it has been shown, or
            // this chain fails on null; TransformFromDevice converts device pixels to WPF units.
            var dpiFactor = PresentationSource.FromVisual(pWindow).CompositionTarget.TransformFromDevice;
            // Control.MousePosition is in device pixels; at 150% scaling a cursor at (1500, 900)
            // becomes (1000, 600).
            var point = dpiFactor.Transform(new Point(Control.MousePosition.X, Control.MousePosition.Y));
            switch (pHorizontalAnchor)
            {
                case HorizontalAnchor.Middle:
                    // Middle centres the window horizontally on the cursor: with cursor X 1000 and
                    // ActualWidth 400, Left becomes 800.
                    pWindow.Left = point.X - pWindow.ActualWidth / 2;
                    break;
                case HorizontalAnchor.Left:
                    pWindow.Left = point.X;
                    break;
                case HorizontalAnchor.Right:
                    // Right puts the window's right edge at the cursor; ActualWidth is 0 before
                    // layout, which would place the left edge there instead.
                    pWindow.Left = point.X - pWindow.ActualWidth;
                    break;
            }

            switch (pVerticalAnchor)
            {
                case VerticalAnchor.Center:
                    // Center uses ActualHeight, which also reads 0 until the window has been laid
                    // out.
                    pWindow.Top = point.Y - pWindow.ActualHeight / 2;
                    break;
                case VerticalAnchor.Top:
                    pWindow.Top = point.Y;
                    break;
                case VerticalAnchor.Bottom:
                    pWindow.Top = point.Y - pWindow.ActualHeight;
                    break;
            }
        }
    }
}
