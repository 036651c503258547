/*
 * Two fixed 32-byte ANSI fields read from native memory; marshalling keeps at most 31 characters
 * of each.
 */
using System;
using System.Runtime.InteropServices;

namespace valrodor
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct ValrodorHawkVersions
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public String firmwareVersion;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public String hardwareVersion;
    }
}
