using System.Runtime.InteropServices;

namespace valrodor
{
    /// <summary>
    /// 16 bytes: the pixel type, the resolution and the frame rate of one stream mode.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ValrodorHawkStreamFrameMode
    {
        public ValrodorHawkPixelType pixelType;
        public int resolutionX;
        public int resolutionY;
        public int fps;
    }
}
