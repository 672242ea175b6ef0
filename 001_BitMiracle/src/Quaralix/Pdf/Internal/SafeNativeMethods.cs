/*
 * Windows GDI and user32 P/Invoke declarations for reading font data through a device context.
 * GetDC obtains a DC and SelectObject puts a font into it. GetFontData copies table bytes into a
 * buffer, and ReleaseDC and DeleteObject free the handles afterwards. They run only on Windows.
 */
using System;
using System.Runtime.InteropServices;

namespace BitMiracle.Quaralix.Pdf.Internal
{
    internal static class SafeNativeMethods
    {
        [DllImport("gdi32", CharSet = CharSet.Ansi)]
        internal static extern int DeleteObject(IntPtr hObject);

        [DllImport("gdi32", CharSet = CharSet.Ansi)]
        internal static extern int GetFontData(
            IntPtr hdc,
            int dwTable,
            int dwOffset,
            byte[] lpvBuffer,
            int cbData);

        [DllImport("gdi32", CharSet = CharSet.Ansi)]
        internal static extern IntPtr SelectObject(IntPtr hdc, IntPtr hObject);

        [DllImport("user32")]
        internal static extern IntPtr GetDC(IntPtr hwnd);

        [DllImport("user32")]
        internal static extern int ReleaseDC(IntPtr hwnd, IntPtr hdc);
    }
}
