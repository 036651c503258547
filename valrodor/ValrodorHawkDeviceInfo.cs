/*
 * One entry of the native device list in the library's sequential layout: two ids, then a fixed
 * 64-byte ANSI address.
 */
using System;
using System.Runtime.InteropServices;

namespace valrodor
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct ValrodorHawkDeviceInfo
    {
        public int vendorId;
        public int productId;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public String deviceAddress;
    }
}
