using System.Runtime.InteropServices;

namespace valrodor
{
    /// <summary>
    /// The raw parameter blocks stored on the device: nine floats each, fx, fy, cx, cy, k1, k2,
    /// p1, p2, k3, at offsets 0 to 32.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ValrodorHawkDeviceIntrinsicParams
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 36)]
        public byte[] liteIrIntrinsicParams;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 36)]
        public byte[] colorIntrinsicParams;
    }
}
