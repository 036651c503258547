using System.Runtime.InteropServices;

namespace valrodor
{
    /// <summary>
    /// Focal lengths, principal point and distortion terms of one camera.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ValrodorHawkCameraIntrinsic
    {
        public float fxParam;
        public float fyParam;
        public float cxParam;
        public float cyParam;
        public float k1Param;
        public float k2Param;
        public float p1Param;
        public float p2Param;
        public float k3Param;
    }
}
