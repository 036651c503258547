/*
 * Gives the layout of the header that follows the 14-byte file header, so pixel data starts at
 * offset 54; its nine 4-byte and two 2-byte fields fill 40 bytes with no padding.
 */
using System.Runtime.InteropServices;

namespace HawkDepthView_WinForm
{
    /// <summary>
    /// The 40-byte bitmap info header.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct BMPINFO
    {
        public uint biSize;
        public uint biWidth;
        public uint biHeight;
        public ushort biPlanes;
        public ushort biBitCount;
        public uint biCompression;
        public uint biSizeImage;
        public uint biXPelsPerMeter;
        public uint biYPelsPerMeter;
        public uint biClrUsed;
        public uint biClrImportant;
    }
}
