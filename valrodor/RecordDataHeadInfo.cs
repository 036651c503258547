using System.Runtime.InteropServices;

namespace valrodor
{
    /// <summary>
    /// Header of one record in a stream recording, 32 bytes. dataSize bytes of the frame's pixels
    /// follow it. The first field is the stream type, a small value, so a reader that peeks at
    /// the next character sees a plain one.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RecordDataHeadInfo
    {
        public uint streamType;
        public uint width;
        public uint height;
        public uint pixelType;
        public uint frameIndex;
        public uint dataSize;
        public ulong timeStamp;
    }
}
