using System;
using System.Runtime.InteropServices;

namespace valrodor
{
    /// <summary>
    /// Called by the native library when a device is connected or disconnected.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void ValrodorHawkDeviceStateCallback(String uri, ValrodorHawkDeviceStatus state);
}
