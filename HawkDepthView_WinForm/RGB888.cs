using System.Runtime.InteropServices;

namespace HawkDepthView_WinForm
{
    /// <summary>
    /// One pixel of a colour frame in the device's byte order.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RGB888
    {
        public byte r;
        public byte g;
        public byte b;
    }
}
