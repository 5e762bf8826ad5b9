/*
 * Reads the cursor position in screen pixels through Win32 GetCursorPos. It converts that point
 * with PointFromScreen into coordinates relative to the given visual, which must be shown on
 * screen for the conversion.
 */
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;

namespace ObveNor
{
    public static class MouseHelper
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct Win32Point
        {
            public int X;
            public int Y;
        };

        [DllImport("user32.dll")]
        private static extern bool GetCursorPos(ref Win32Point lpPoint);

        public static Point GetMousePosition(Visual relativeTo)
        {
            var w = new Win32Point();
            GetCursorPos(ref w);

            return relativeTo.PointFromScreen(new Point(w.X, w.Y));
        }
    }
}
