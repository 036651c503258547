using System.Runtime.InteropServices;

namespace HawkDepthView_WinForm
{
    /// <summary>
    /// The 14-byte bitmap file header, packed with no padding.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BMPHEADER
    {
        public ushort bfType;
        public uint bfSize;
        public ushort bfReserved1;
        public ushort bfReserved2;
        public uint bfOffBits;
    }
}
