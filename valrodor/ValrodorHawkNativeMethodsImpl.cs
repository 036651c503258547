/*
 * Binds the camera's native library through P/Invoke, every call using cdecl and, except the
 * current-frame-mode query, returning an int status. Handles derive from one another: an address
 * opens a device handle, which opens a stream, which opens a record, each released by its own
 * close or destroy call. Most structs cross as IntPtr, so callers allocate or read them with
 * Marshal against the matching sequential layouts.
 */
using System;
using System.Runtime.InteropServices;

namespace valrodor
{
    /// <summary>
    /// The calls into the camera's native driver library. Handles are the library's own pointers;
    /// statuses are ValrodorHawkStatus values.
    /// </summary>
    internal static class ValrodorHawkNativeMethodsImpl
    {
        /// <summary>
        /// Given without extension, so the runtime probes platform forms such as valrodorhawk.dll
        /// or libvalrodorhawk.so.
        /// </summary>
        private const string DllName = "valrodorhawk";

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int valrodorInit();

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int valrodorRelease();

        /// <summary>
        /// The marshaller makes a native function pointer from the delegate but does not keep the
        /// delegate alive, so the caller must hold it for as long as the library may invoke it.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int valrodorSetDeviceStateCallback(ValrodorHawkDeviceStateCallback callback);

        /// <summary>
        /// deviceList points at deviceCount ValrodorHawkDeviceInfo structs owned by the library.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int valrodorGetDeviceList(ref IntPtr deviceList, ref int deviceCount);

        /// <summary>
        /// deviceAddress is sent as a null-terminated narrow string; on success, device receives
        /// the handle the other device calls take.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int valrodorOpenDeviceByAddr(String deviceAddress, ref IntPtr device);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int valrodorCloseDevice(IntPtr device);

        /// <summary>
        /// The caller allocates the block,
        /// Marshal.SizeOf&lt;ValrodorHawkDeviceIntrinsicParams&gt;() = 72 bytes, and reads it back
        /// with Marshal.PtrToStructure; cx is then BitConverter.ToSingle(colorIntrinsicParams, 8).
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int valrodorGetDeviceIntriscParams(IntPtr device, IntPtr intrinsicParams);

        /// <summary>
        /// flagMode is int here while valrodorOpenStream takes uint; both carry ORed
        /// ValrodorHawkStreamFlagMode bits, e.g. COLOR | DEPTH = 3.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int valrodorSetStreamFlagMode(IntPtr device, int flagMode);

        /// <summary>
        /// A ValrodorHawkStreamType cast to uint is accepted too, since its values equal the flags;
        /// stream receives the handle used for reading frames, recording and closing.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int valrodorOpenStream(IntPtr device, uint streamFlag, ref IntPtr stream);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int valrodorCloseStream(IntPtr stream);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int valrodorOpenRecord(IntPtr stream, String recordFileName, ref IntPtr record);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int valrodorStartRecord(IntPtr record);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int valrodorStopRecord(IntPtr record);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int valrodorDestroyRecord(IntPtr record);

        /// <summary>
        /// frameModes points at frameModeCount ValrodorHawkStreamFrameMode structs owned by the
        /// library.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int valrodorGetSupportStreamFrameMode(IntPtr device, uint streamType, ref IntPtr frameModes, ref int frameModeCount);

        /// <summary>
        /// frameMode points at one 16-byte ValrodorHawkStreamFrameMode, e.g. element i of the
        /// supported-mode array at frameModes + i * 16.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int valrodorSetStreamFrameMode(IntPtr device, uint streamType, IntPtr frameMode);

        /// <summary>
        /// Returns the library's own ValrodorHawkStreamFrameMode, or zero when there is none.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr valrodorGetCurrentStramFrameMode(IntPtr device, uint streamType);

        /// <summary>
        /// frame receives a ValrodorHawkImageFrame that valrodorReleaseFrame frees.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int valrodorReadFrame(IntPtr stream, ref IntPtr frame, int timeout);

        /// <summary>
        /// The frame pointer goes by ref so the library can update the caller's variable; copy
        /// dataSize bytes from pData first, since the pixels belong to the frame.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int valrodorReleaseFrame(ref IntPtr frame);

        /// <summary>
        /// pointCloud is a blittable struct passed by reference, so passing ref points[0] of an
        /// array sized for the output lets the library write the whole cloud in place; pixelType
        /// takes a ValrodorHawkPixelType cast to uint.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int valrodorConvertDepthToPointCloud(IntPtr depthData, uint width, uint height, float factor,
            float fx, float fy, float cx, float cy, ref ValrodorHawkPoint3D pointCloud, uint pixelType);

        /// <summary>
        /// The caller supplies a ValrodorHawkVersions-sized block, 64 bytes, and reads it back with
        /// Marshal.PtrToStructure.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int valrodorGetVersion(IntPtr device, IntPtr version);

        /// <summary>
        /// The caller supplies a ValrodorHawkDeviceInfo-sized block, 4 + 4 + 64 = 72 bytes.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int valrodorGetCurrentDeviceInfo(IntPtr device, IntPtr deviceInfo);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int valrodorSetStreamMirror(IntPtr device, uint mirrorType);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int valrodorEnableRegistration(IntPtr device, uint enable);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int valrodorSetDenoise(IntPtr device, uint enable);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int valrodorSetFilleHole(IntPtr device, uint enable);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int valrodorEnableTemperarureCompensation(IntPtr device, uint enable);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int valrodorRecoveryColorAE(IntPtr device);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int valrodorSetColorExposureGain(IntPtr device, uint exposureTime, uint gain);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int valrodorSetDepthAE(IntPtr device, uint enable);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int valrodorEnableSlaveMode(IntPtr device, uint enable);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int valrodorGetMasterSlaveMode(IntPtr device, ref uint mode);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int valrodorSetDepthExposure(IntPtr device, uint exposureTime);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int valrodorSetDepthGain(IntPtr device, uint gain);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int valrodorSetDepthElectricCurrent(IntPtr device, uint value);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int valrodorSetDepthDefaultGainExposure(IntPtr device);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int valrodorSetFrameSync(IntPtr device, uint enable);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int valrodorSetSystemClock(IntPtr device);
    }
}
