using System.Runtime.InteropServices;

namespace HawkDepthView_WinForm
{
    /// <summary>
    /// One pixel in the byte order of a Format24bppRgb bitmap, which stores blue first.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct BGR888
    {
        public byte b;
        public byte g;
        public byte r;
    }
}
