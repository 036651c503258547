/*
 * One point-cloud point: three sequential floats, blittable, so arrays pass without copying.
 */
using System.Runtime.InteropServices;

namespace valrodor
{
    [StructLayout(LayoutKind.Sequential)]
    public struct ValrodorHawkPoint3D
    {
        public float x;
        public float y;
        public float z;
    }
}
