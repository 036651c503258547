using System;
using System.Runtime.InteropServices;

namespace valrodor
{
    /// <summary>
    /// Header of a native frame as a stream read returns it. pData points at dataSize bytes of
    /// pixels owned by the native frame.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ValrodorHawkImageFrame
    {
        public ValrodorHawkStreamType type;
        public ValrodorHawkPixelType pixelType;
        public uint width;
        public uint height;
        public uint fps;
        public uint dataSize;
        public uint frameIndex;
        public ulong timeStamp;
        public IntPtr pData;
    }
}
