/*
 * Wraps one native camera device and its streams behind the ValrodorHawkDevice interface. Each
 * operation is forwarded to ValrodorHawkNativeMethodsImpl, and its int status is returned. Open
 * must succeed first: it stores the device handle and caches the depth and color intrinsics that
 * convertDepthToPointCloud reads later, and most methods return -1 while that handle is zero.
 * startStreams fills the four stream handles that the frame readers, startRecord and stopStreams
 * depend on, and the color and depth records hang off their stream handles. Structs reach the
 * native side through Marshal.AllocHGlobal buffers, which are freed on both the OK and the failure
 * path.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using valrodor;

namespace valrodor
{
    public class ValrodorHawkDeviceImpl : ValrodorHawkDevice
    {

        /// <summary>
        /// Only copies the identifiers and the address string. No native call happens until Open,
        /// which uses the stored address to find the device.
        /// </summary>
        public ValrodorHawkDeviceImpl(ValrodorHawkDeviceInfo info)
        {
            this.m_vendorId = info.vendorId;
            this.m_productId = info.productId;
            this.m_strDeviceUri = info.deviceAddress;
        }

        public int GetVendorId()
        {
            return this.m_vendorId;
        }

        public int GetProductId()
        {
            return this.m_productId;
        }

        public int GetFd()
        {
            return this.m_fd;
        }

        public String GetDeviceUrl()
        {
            return this.m_strDeviceUri;
        }

	    public int Open()
		{
		    // A second Open on a device that is already open keeps the existing handle and reports
		    // OK instead of opening another native handle.
		    if (IntPtr.Zero != this.m_deviceHandle)
		    {
                System.Console.WriteLine("Device is Already Opened!");
                return (int)ValrodorHawkStatus.VALRODOR_HAWK_STATUS_OK;
		    }
            // Registration is reset before opening, so convertDepthToPointCloud uses the depth
            // intrinsics until setRegistrationEnable(true) returns OK.
            this.mbRegisEnable = false;
            // On success the native call writes the new handle into m_deviceHandle through the ref
            // parameter.
            int status = ValrodorHawkNativeMethodsImpl.valrodorOpenDeviceByAddr(this.m_strDeviceUri, ref this.m_deviceHandle);
            if ((int)ValrodorHawkStatus.VALRODOR_HAWK_STATUS_OK != status)
            {
                return status;
            }
            // Intrinsics are cached only after a successful open. If reading them fails inside
            // initParams, Open still returns OK and the cached fields keep whatever they held.
            this.initParams();
            return status;
		}

        /// <summary>
        /// Reads the intrinsic block from the device once and caches halved fx, fy, cx and cy for
        /// the depth path and for color. Each byte array holds packed 4-byte floats, read with
        /// BitConverter.ToSingle at offsets 0, 4, 8 and 12.
        /// </summary>
        private void initParams()
        {
            if (IntPtr.Zero == m_deviceHandle)
            {
                return;
            }
            // An empty struct is marshaled into the buffer first, so the native call gets memory
            // of exactly the marshaled size.
            ValrodorHawkDeviceIntrinsicParams pParams = new ValrodorHawkDeviceIntrinsicParams();
            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(pParams));
            Marshal.StructureToPtr(pParams, ptr, true);
            int status = ValrodorHawkNativeMethodsImpl.valrodorGetDeviceIntriscParams(m_deviceHandle, ptr);
            if ((int)ValrodorHawkStatus.VALRODOR_HAWK_STATUS_OK != status)
            {
                Marshal.FreeHGlobal(ptr);
                return;
            }
            pParams = (ValrodorHawkDeviceIntrinsicParams) Marshal.PtrToStructure(ptr, typeof(ValrodorHawkDeviceIntrinsicParams));
            Marshal.FreeHGlobal(ptr);
            // The depth intrinsics come from the lite IR block, not from a block of their own.
            this.mDepthIntrinsic.fxParam = BitConverter.ToSingle(pParams.liteIrIntrinsicParams, 0);
            this.mDepthIntrinsic.fyParam = BitConverter.ToSingle(pParams.liteIrIntrinsicParams, 4);
            this.mDepthIntrinsic.cxParam = BitConverter.ToSingle(pParams.liteIrIntrinsicParams, 8);
            this.mDepthIntrinsic.cyParam = BitConverter.ToSingle(pParams.liteIrIntrinsicParams, 12);
            // These halved values are what convertDepthToPointCloud uses for frame widths other
            // than 1280, 800, 320 and 200; a stored cx of 640 is cached as 320.
            this.mDepthIntrinsic.fxParam = (float) (this.mDepthIntrinsic.fxParam / 2.0);
            this.mDepthIntrinsic.fyParam = (float)(this.mDepthIntrinsic.fyParam / 2.0);
            this.mDepthIntrinsic.cxParam = (float)(this.mDepthIntrinsic.cxParam / 2.0);
            this.mDepthIntrinsic.cyParam = (float)(this.mDepthIntrinsic.cyParam / 2.0);

            // The color block has the same layout and gets the same halving.
            this.mColorIntrinsic.fxParam = BitConverter.ToSingle(pParams.colorIntrinsicParams, 0);
            this.mColorIntrinsic.fyParam = BitConverter.ToSingle(pParams.colorIntrinsicParams, 4);
            this.mColorIntrinsic.cxParam = BitConverter.ToSingle(pParams.colorIntrinsicParams, 8);
            this.mColorIntrinsic.cyParam = BitConverter.ToSingle(pParams.colorIntrinsicParams, 12);
            this.mColorIntrinsic.fxParam = (float)(this.mColorIntrinsic.fxParam / 2.0);
            this.mColorIntrinsic.fyParam = (float)(this.mColorIntrinsic.fyParam / 2.0);
            this.mColorIntrinsic.cxParam = (float)(this.mColorIntrinsic.cxParam / 2.0);
            this.mColorIntrinsic.cyParam = (float)(this.mColorIntrinsic.cyParam / 2.0);
        }

	    /// <summary>
	    /// Streams and records are torn down even when the device handle is zero. In that case -1
	    /// is then returned without a native close call.
	    /// </summary>
	    public int Close()
		{
            this.stopAllStreams();
            if (IntPtr.Zero == m_deviceHandle)
            {
                return -1;
            }
            int status = ValrodorHawkNativeMethodsImpl.valrodorCloseDevice(m_deviceHandle);
            // The handle is cleared only on OK. After a failed close the device still counts as
            // open, and Close can be called again.
            if ((int)ValrodorHawkStatus.VALRODOR_HAWK_STATUS_OK == status)
            {
                m_deviceHandle = IntPtr.Zero;
            }
            return status;
        }

		public override int setStreamFlagMode(ValrodorHawkStreamFlagMode flagMode)
        {
            return ValrodorHawkNativeMethodsImpl.valrodorSetStreamFlagMode(this.m_deviceHandle, (int)flagMode);
        }

        /// <summary>
        /// Tries to open each requested stream on its own and reports OK only if every one of them
        /// opened.
        /// </summary>
        public override int startStreams(int streamFlags)
		{
            lock (Singleton_Lock)
            {
                // Zero or negative flags are rejected before anything is opened.
                if (streamFlags <= 0)
                {
                    return -1;
                }
                // A value with bits set but none of the four known flags is also rejected. Unknown
                // bits alongside a known flag are ignored.
                if ((streamFlags & (int)ValrodorHawkStreamFlagMode.VALRODOR_HAWK_COLOR_FLAG) == 0 &&
                    (streamFlags & (int)ValrodorHawkStreamFlagMode.VALRODOR_HAWK_DEPTH_FLAG) == 0 &&
                    (streamFlags & (int)ValrodorHawkStreamFlagMode.VALRODOR_HAWK_IR_FLAG) == 0 &&
                    (streamFlags & (int)ValrodorHawkStreamFlagMode.VALRODOR_HAWK_LIGHT_IR_FLAG) == 0)
                {
                    return -1;
                }
                // Collects the requested flags so they can be compared at the end with the flags
                // that actually opened in this call.
                uint iSetFrame = 0;
                // Reset on each call, so it reflects only the streams opened by this call, not
                // streams still open from earlier calls.
                this.m_iSetFrameFlag = 0;
                if ((streamFlags & (int)ValrodorHawkStreamFlagMode.VALRODOR_HAWK_COLOR_FLAG) > 0)
                {
                    iSetFrame |= (uint)ValrodorHawkStreamFlagMode.VALRODOR_HAWK_COLOR_FLAG;
                    // A failure clears only this stream's handle, and the other requested streams
                    // are still tried.
                    int status = ValrodorHawkNativeMethodsImpl.valrodorOpenStream(m_deviceHandle, (uint)ValrodorHawkStreamFlagMode.VALRODOR_HAWK_COLOR_FLAG, ref this.m_pColorStream);
                    if ((int)ValrodorHawkStatus.VALRODOR_HAWK_STATUS_OK != status)
                    {
                        this.m_pColorStream = IntPtr.Zero;
                    }
                    else
                    {
                        this.m_iSetFrameFlag |= (uint)ValrodorHawkStreamFlagMode.VALRODOR_HAWK_COLOR_FLAG;
                    }
                }
                if ((streamFlags & (int)ValrodorHawkStreamFlagMode.VALRODOR_HAWK_DEPTH_FLAG) > 0)
                {
                    iSetFrame |= (uint)ValrodorHawkStreamFlagMode.VALRODOR_HAWK_DEPTH_FLAG;
                    int status = ValrodorHawkNativeMethodsImpl.valrodorOpenStream(m_deviceHandle, (uint)ValrodorHawkStreamFlagMode.VALRODOR_HAWK_DEPTH_FLAG, ref this.m_pDepthStream);
                    if ((int)ValrodorHawkStatus.VALRODOR_HAWK_STATUS_OK != status)
                    {
                        this.m_pDepthStream = IntPtr.Zero;
                    }
                    else
                    {
                        this.m_iSetFrameFlag |= (uint)ValrodorHawkStreamFlagMode.VALRODOR_HAWK_DEPTH_FLAG;
                    }
                }
                if ((streamFlags & (int)ValrodorHawkStreamFlagMode.VALRODOR_HAWK_IR_FLAG) > 0)
                {
                    iSetFrame |= (uint)ValrodorHawkStreamFlagMode.VALRODOR_HAWK_IR_FLAG;
                    int status = ValrodorHawkNativeMethodsImpl.valrodorOpenStream(m_deviceHandle, (uint)ValrodorHawkStreamFlagMode.VALRODOR_HAWK_IR_FLAG, ref this.m_pIRStream);
                    if ((int)ValrodorHawkStatus.VALRODOR_HAWK_STATUS_OK != status)
                    {
                        this.m_pIRStream = IntPtr.Zero;
                    }
                    else
                    {
                        this.m_iSetFrameFlag |= (uint)ValrodorHawkStreamFlagMode.VALRODOR_HAWK_IR_FLAG;
                    }
                }
                if ((streamFlags & (int)ValrodorHawkStreamFlagMode.VALRODOR_HAWK_LIGHT_IR_FLAG) > 0)
                {
                    iSetFrame |= (uint)ValrodorHawkStreamFlagMode.VALRODOR_HAWK_LIGHT_IR_FLAG;
                    int status = ValrodorHawkNativeMethodsImpl.valrodorOpenStream(m_deviceHandle, (uint)ValrodorHawkStreamFlagMode.VALRODOR_HAWK_LIGHT_IR_FLAG, ref this.m_pLightIRStream);
                    if ((int)ValrodorHawkStatus.VALRODOR_HAWK_STATUS_OK != status)
                    {
                        this.m_pLightIRStream = IntPtr.Zero;
                    }
                    else
                    {
                        this.m_iSetFrameFlag |= (uint)ValrodorHawkStreamFlagMode.VALRODOR_HAWK_LIGHT_IR_FLAG;
                    }
                }
                // Any requested stream that failed makes the call return -1. For color|depth where
                // only color opens, iSetFrame is color|depth and m_iSetFrameFlag is color, so the
                // result is -1. Streams that did open keep their handles and stay open.
                if (iSetFrame != this.m_iSetFrameFlag)
                {
                    return -1;
                }
            }
            return (int)ValrodorHawkStatus.VALRODOR_HAWK_STATUS_OK;
        }

        /// <summary>
        /// Closes the requested streams in the order color, depth, IR, light IR, and clears each
        /// handle after its close call whatever that call returned.
        /// </summary>
        public override int stopStreams(int streamFlags)
		{
            lock (Singleton_Lock)
            {
                int closeDepthStreamStatus = 0;
                int closeColorStreamStatus = 0;
                int closeIrStreamStatus = 0;
                int closeLightIrStreamStatus = 0;
                if ((streamFlags & (int)ValrodorHawkStreamFlagMode.VALRODOR_HAWK_COLOR_FLAG) > 0)
                {
                    // A requested stream that is not open returns -1 at once. Streams earlier in
                    // the order have already been closed by then, and later ones are left
                    // untouched.
                    if (IntPtr.Zero == m_pColorStream)
                    {
                        return -1;
                    }
                    // Recording on the stream is stopped before the stream itself closes. If no
                    // record is open, stopRecord just prints and returns -1, which is ignored
                    // here.
                    this.stopRecord(ValrodorHawkStreamType.VALRODOR_HAWK_COLOR_STREAM);
                    closeColorStreamStatus = ValrodorHawkNativeMethodsImpl.valrodorCloseStream(this.m_pColorStream);
                    this.m_pColorStream = IntPtr.Zero;
                }
                if ((streamFlags & (int)ValrodorHawkStreamFlagMode.VALRODOR_HAWK_DEPTH_FLAG) > 0)
                {
                    if (IntPtr.Zero == m_pDepthStream)
                    {
                        return -1;
                    }
                    this.stopRecord(ValrodorHawkStreamType.VALRODOR_HAWK_DEPTH_STREAM);
                    closeDepthStreamStatus = ValrodorHawkNativeMethodsImpl.valrodorCloseStream(this.m_pDepthStream);
                    this.m_pDepthStream = IntPtr.Zero;
                }
                if ((streamFlags & (int)ValrodorHawkStreamFlagMode.VALRODOR_HAWK_IR_FLAG) > 0)
                {
                    if (IntPtr.Zero == m_pIRStream)
                    {
                        return -1;
                    }
                    // IR and light IR streams carry no record, so they are closed directly.
                    closeIrStreamStatus = ValrodorHawkNativeMethodsImpl.valrodorCloseStream(this.m_pIRStream);
                    this.m_pIRStream = IntPtr.Zero;
                }
                if ((streamFlags & (int)ValrodorHawkStreamFlagMode.VALRODOR_HAWK_LIGHT_IR_FLAG) > 0)
                {
                    if (IntPtr.Zero == m_pLightIRStream)
                    {
                        return -1;
                    }
                    closeLightIrStreamStatus = ValrodorHawkNativeMethodsImpl.valrodorCloseStream(this.m_pLightIRStream);
                    this.m_pLightIRStream = IntPtr.Zero;
                }
                // Only a negative close status turns into -1. Streams that were not requested keep
                // their status of 0.
                if (closeDepthStreamStatus < 0 ||
                    closeColorStreamStatus < 0 ||
                    closeIrStreamStatus < 0 ||
                    closeLightIrStreamStatus < 0)
                {
                    return -1;
                }
            }
            return (int)ValrodorHawkStatus.VALRODOR_HAWK_STATUS_OK;
        }

        /// <summary>
        /// Only color and depth can be recorded, and only while that stream is open. A record is
        /// opened on the stream handle with the given file name and then started.
        /// </summary>
        public override int startRecord(ValrodorHawkStreamType streamType, String recordFileName)
        {
            if (streamType == ValrodorHawkStreamType.VALRODOR_HAWK_COLOR_STREAM)
            {
                if (IntPtr.Zero == m_pColorStream)
                {
                    Console.WriteLine("please open color stream first!");
                    return -1;
                }
                // An existing record is kept: the call returns OK without opening a new file, so
                // recordFileName goes unused in that case.
                if (IntPtr.Zero != m_pColorStreamRecord)
                {
                    Console.WriteLine("already start color record!");
                    return (int)ValrodorHawkStatus.VALRODOR_HAWK_STATUS_OK;
                }
                // If opening the record fails, its status is returned and no start is attempted.
                int status = ValrodorHawkNativeMethodsImpl.valrodorOpenRecord(m_pColorStream, recordFileName, ref m_pColorStreamRecord);
                if ((int)ValrodorHawkStatus.VALRODOR_HAWK_STATUS_OK != status)
                {
                    return status;
                }
                status = ValrodorHawkNativeMethodsImpl.valrodorStartRecord(m_pColorStreamRecord);
                return status;
            }
            else if (streamType == ValrodorHawkStreamType.VALRODOR_HAWK_DEPTH_STREAM)
            {
                if (IntPtr.Zero == m_pDepthStream)
                {
                    Console.WriteLine("please open depth stream first!");
                    return -1;
                }
                if (IntPtr.Zero != m_pDepthStreamRecord)
                {
                    Console.WriteLine("already start depth record!");
                    return (int)ValrodorHawkStatus.VALRODOR_HAWK_STATUS_OK;
                }
                int status = ValrodorHawkNativeMethodsImpl.valrodorOpenRecord(m_pDepthStream, recordFileName, ref m_pDepthStreamRecord);
                if ((int)ValrodorHawkStatus.VALRODOR_HAWK_STATUS_OK != status)
                {
                    return status;
                }
                status = ValrodorHawkNativeMethodsImpl.valrodorStartRecord(m_pDepthStreamRecord);
                return status;
            }
            else
            {
                Console.WriteLine("this  stream not support record!");
                return -1;
            }
        }

        /// <summary>
        /// Stops and then destroys the record, and clears its handle so that startRecord can open a
        /// new one. The native stop and destroy statuses are not checked, and OK is returned
        /// whenever a record existed.
        /// </summary>
        public override int stopRecord(ValrodorHawkStreamType streamType)
        {
            if (streamType == ValrodorHawkStreamType.VALRODOR_HAWK_COLOR_STREAM)
            {
                if (IntPtr.Zero == m_pColorStreamRecord)
                {
                    Console.WriteLine("not open color record!");
                    return -1;
                }
                ValrodorHawkNativeMethodsImpl.valrodorStopRecord(this.m_pColorStreamRecord);
                ValrodorHawkNativeMethodsImpl.valrodorDestroyRecord(this.m_pColorStreamRecord);
                this.m_pColorStreamRecord = IntPtr.Zero;
                return (int)ValrodorHawkStatus.VALRODOR_HAWK_STATUS_OK;
            }
            else if (streamType == ValrodorHawkStreamType.VALRODOR_HAWK_DEPTH_STREAM)
            {
                if (IntPtr.Zero == m_pDepthStreamRecord)
                {
                    Console.WriteLine("not open depth record!");
                    return -1;
                }
                ValrodorHawkNativeMethodsImpl.valrodorStopRecord(this.m_pDepthStreamRecord);
                // Unlike the color branch, this falls through to the final OK return, which gives
                // the same result.
                ValrodorHawkNativeMethodsImpl.valrodorDestroyRecord(this.m_pDepthStreamRecord);
                this.m_pDepthStreamRecord = IntPtr.Zero;
            }
            else
            {
                Console.WriteLine("this  stream not support record!");
                return -1;
            }
            return (int)ValrodorHawkStatus.VALRODOR_HAWK_STATUS_OK;
        }

        /// <summary>
        /// Does the same teardown as stopStreams for every stream that is open, but skips closed
        /// ones instead of failing and ignores every status, so Close always reaches the device
        /// close.
        /// </summary>
        private void stopAllStreams()
        {
            if (IntPtr.Zero != this.m_pColorStream)
            {
                this.stopRecord(ValrodorHawkStreamType.VALRODOR_HAWK_COLOR_STREAM);
                ValrodorHawkNativeMethodsImpl.valrodorCloseStream(this.m_pColorStream);
                this.m_pColorStream = IntPtr.Zero;
            }
            if (IntPtr.Zero != this.m_pDepthStream)
            {
                this.stopRecord(ValrodorHawkStreamType.VALRODOR_HAWK_DEPTH_STREAM);
                ValrodorHawkNativeMethodsImpl.valrodorCloseStream(this.m_pDepthStream);
                this.m_pDepthStream = IntPtr.Zero;
            }
            if (IntPtr.Zero != this.m_pIRStream)
            {
                ValrodorHawkNativeMethodsImpl.valrodorCloseStream(this.m_pIRStream);
                this.m_pIRStream = IntPtr.Zero;
            }
            if (IntPtr.Zero != this.m_pLightIRStream)
            {
                ValrodorHawkNativeMethodsImpl.valrodorCloseStream(this.m_pLightIRStream);
                this.m_pLightIRStream = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Returns an empty list, never null, when the device is closed, when the native call fails
        /// or when it reports no modes.
        /// </summary>
        public override List<ValrodorHawkStreamFrameMode> getSupportFrameModes(ValrodorHawkStreamType streamType)
        {
            int status = 0;
            List<ValrodorHawkStreamFrameMode> vect = new List<ValrodorHawkStreamFrameMode>();
            if (IntPtr.Zero == m_deviceHandle)
            {
                return vect;
            }
            int frameModeCount = 0;
            IntPtr ptModes = IntPtr.Zero;
            // The native call returns a pointer to an array of frameModeCount structs. A non-OK
            // status or a count of zero gives an empty list.
            status = ValrodorHawkNativeMethodsImpl.valrodorGetSupportStreamFrameMode(m_deviceHandle, (uint)streamType, ref ptModes, ref frameModeCount);
            if ((int)ValrodorHawkStatus.VALRODOR_HAWK_STATUS_OK != status || 0 == frameModeCount)
            {
                return vect;
            }
            for (int i = 0; i < frameModeCount; ++i)
            {
                // Element i is read at ptModes plus i times the marshaled struct size, using
                // 64-bit address math. If the struct marshals to 12 bytes, element 2 starts at
                // byte 24.
                ValrodorHawkStreamFrameMode mode = (ValrodorHawkStreamFrameMode)Marshal.PtrToStructure(new IntPtr(ptModes.ToInt64() + (Marshal.SizeOf(typeof(ValrodorHawkStreamFrameMode)) * i)), typeof(ValrodorHawkStreamFrameMode));
                vect.Add(mode);
            }
            return vect;
        }

        public override int setFrameMode(ValrodorHawkStreamType streamType, ValrodorHawkStreamFrameMode frameMode)
        {
            lock (Singleton_Lock)
            {
                if (IntPtr.Zero == m_deviceHandle)
                {
                    return -1;
                }
                // frameMode is copied into a temporary unmanaged buffer for the call, and the
                // buffer is freed right after.
                IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(ValrodorHawkStreamFrameMode)));
                Marshal.StructureToPtr(frameMode, ptr, true);
                int status = ValrodorHawkNativeMethodsImpl.valrodorSetStreamFrameMode(m_deviceHandle, (uint)streamType, ptr);
                Marshal.FreeHGlobal(ptr);
                return status;
            }
        }

        public override int getCurrentFrameMode(ValrodorHawkStreamType streamType, ref ValrodorHawkStreamFrameMode frameMode)
        {
            if (IntPtr.Zero == m_deviceHandle)
            {
                return -1;
            }
            // The result is read straight from the returned pointer, and nothing here frees it. A
            // zero pointer maps to -1 and leaves frameMode unchanged.
            IntPtr ptrFrameMode = ValrodorHawkNativeMethodsImpl.valrodorGetCurrentStramFrameMode(m_deviceHandle, (uint)streamType);
            if (IntPtr.Zero == ptrFrameMode)
            {
                return -1;
            }
            frameMode = (ValrodorHawkStreamFrameMode)Marshal.PtrToStructure(ptrFrameMode, typeof(ValrodorHawkStreamFrameMode));
            return (int)ValrodorHawkStatus.VALRODOR_HAWK_STATUS_OK;
        }
    
        /// <summary>
        /// Passes timeout to the native read, 30 by default. A non-OK status or a zero frame
        /// pointer gives -1 and leaves pFrame unchanged. On success pFrame wraps the native frame,
        /// whose handle releaseFrame later hands back.
        /// </summary>
        public override int readColorFrame(ref ValrodorHawkFrame pFrame, int timeout = 30)
        {
            if (IntPtr.Zero == m_pColorStream)
            {
                return -1;
            }
            IntPtr ptFrame = IntPtr.Zero;
            int status = ValrodorHawkNativeMethodsImpl.valrodorReadFrame(m_pColorStream, ref ptFrame, timeout);
            if ((int)ValrodorHawkStatus.VALRODOR_HAWK_STATUS_OK != status || IntPtr.Zero == ptFrame)
            {
                return -1;
            }
            pFrame = new ValrodorHawkFrameImpl(ptFrame);
            return (int)ValrodorHawkStatus.VALRODOR_HAWK_STATUS_OK;
        }

        /// <summary>
        /// Same steps as readColorFrame, on the depth stream handle; returns -1 while depth is not
        /// started.
        /// </summary>
        public override int readDepthFrame(ref ValrodorHawkFrame pFrame, int timeout = 30)
        {
            if (IntPtr.Zero == m_pDepthStream)
            {
                return -1;
            }
            IntPtr ptFrame = IntPtr.Zero;
            int status = ValrodorHawkNativeMethodsImpl.valrodorReadFrame(m_pDepthStream, ref ptFrame, timeout);
            if ((int)ValrodorHawkStatus.VALRODOR_HAWK_STATUS_OK != status || IntPtr.Zero == ptFrame)
            {
                return -1;
            }
            pFrame = new ValrodorHawkFrameImpl(ptFrame);
            return (int)ValrodorHawkStatus.VALRODOR_HAWK_STATUS_OK;
        }

        /// <summary>
        /// Same steps as readColorFrame, on the IR stream handle.
        /// </summary>
        public override int readIrFrame(ref ValrodorHawkFrame pFrame, int timeout = 30)
        {
            if (IntPtr.Zero == m_pIRStream)
            {
                return -1;
            }
            IntPtr ptFrame = IntPtr.Zero;
            int status = ValrodorHawkNativeMethodsImpl.valrodorReadFrame(m_pIRStream, ref ptFrame, timeout);
            if ((int)ValrodorHawkStatus.VALRODOR_HAWK_STATUS_OK != status || IntPtr.Zero == ptFrame)
            {
                return -1;
            }
            pFrame = new ValrodorHawkFrameImpl(ptFrame);
            return (int)ValrodorHawkStatus.VALRODOR_HAWK_STATUS_OK;
        }

        /// <summary>
        /// Same steps as readColorFrame, on the light IR stream handle.
        /// </summary>
        public override int readLightIrFrame(ref ValrodorHawkFrame pFrame, int timeout = 30)
        {
            if (IntPtr.Zero == m_pLightIRStream)
            {
                return -1;
            }
            IntPtr ptFrame = IntPtr.Zero;
            int status = ValrodorHawkNativeMethodsImpl.valrodorReadFrame(m_pLightIRStream, ref ptFrame, timeout);
            if ((int)ValrodorHawkStatus.VALRODOR_HAWK_STATUS_OK != status || IntPtr.Zero == ptFrame)
            {
                return -1;
            }
            pFrame = new ValrodorHawkFrameImpl(ptFrame);
            return (int)ValrodorHawkStatus.VALRODOR_HAWK_STATUS_OK;
        }

        public override int releaseFrame(ValrodorHawkFrame pFrame)
        {
            if (null == pFrame)
            {
                return -1;
            }
            // The handle is copied into a local before being passed by ref. Whatever the native
            // release writes back does not reach the frame object, which still holds its old
            // handle and data address.
            IntPtr ptFrame = pFrame.getFrameHandle();
            return ValrodorHawkNativeMethodsImpl.valrodorReleaseFrame(ref ptFrame);
        }

        /// <summary>
        /// Converts a depth frame into points, using the color intrinsics while registration is on
        /// and the depth intrinsics otherwise, scaled to the frame width.
        /// </summary>
        public override int convertDepthToPointCloud(ValrodorHawkFrame pFrame, float factor, ValrodorHawkPoint3D[] pointCloud)
        {
            if (null == pFrame)
            {
                return -1;
            }
            float fx = 0.0f;
            float fy = 0.0f;
            float cx = 0.0f;
            float cy = 0.0f;
            if (this.mbRegisEnable)
            {
                fx = this.mColorIntrinsic.fxParam;
                fy = this.mColorIntrinsic.fyParam;
                cx = this.mColorIntrinsic.cxParam;
                cy = this.mColorIntrinsic.cyParam;
            }
            else
            {
                fx = this.mDepthIntrinsic.fxParam;
                fy = this.mDepthIntrinsic.fyParam;
                cx = this.mDepthIntrinsic.cxParam;
                cy = this.mDepthIntrinsic.cyParam;
            }
            // The cached intrinsics are halved, so frames 1280 or 800 wide get the stored values
            // back and frames 320 or 200 wide get a quarter of them. With a stored fx of 1000, the
            // native call sees 1000, 250, or 500 for any other width.
            if (pFrame.getWidth() == 1280 || pFrame.getWidth() == 800)
            {
                fx *= 2;
                fy *= 2;
                cx *= 2;
                cy *= 2;
            }
            else if (pFrame.getWidth() == 320 || pFrame.getWidth() == 200)
            {
                fx /= 2;
                fy /= 2;
                cx /= 2;
                cy /= 2;
            }
            // pointCloud is passed as a ref to its first element, so the native side writes into
            // the managed array in place. The array needs at least one element, or indexing
            // throws, and its length is not passed or checked here.
            int status = ValrodorHawkNativeMethodsImpl.valrodorConvertDepthToPointCloud(
                            pFrame.getDataAddress(), (uint) pFrame.getWidth(), (uint) pFrame.getHeight(), factor,
                            fx, fy, cx, cy, ref pointCloud[0], (uint) pFrame.getPixelType());
            return status;
        }

        public override int getVersion(ref ValrodorHawkVersions version)
        {
            if (IntPtr.Zero == m_deviceHandle)
            {
                return -1;
            }
            // The caller's struct is marshaled in and the native call fills the same buffer. On
            // failure the result is -1, not the native status, and version keeps its passed value.
            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(version));
            Marshal.StructureToPtr(version, ptr, true);
            int status = ValrodorHawkNativeMethodsImpl.valrodorGetVersion(m_deviceHandle, ptr);
            if ((int)ValrodorHawkStatus.VALRODOR_HAWK_STATUS_OK != status)
            {
                Marshal.FreeHGlobal(ptr);
                return -1;
            }
            version = (ValrodorHawkVersions)Marshal.PtrToStructure(ptr, typeof(ValrodorHawkVersions));
            Marshal.FreeHGlobal(ptr);
            return (int)ValrodorHawkStatus.VALRODOR_HAWK_STATUS_OK;
        }

        public override int getCurrentDeviceInfo(ref ValrodorHawkDeviceInfo deviceInfo)
        {
            if (IntPtr.Zero == m_deviceHandle)
            {
                return -1;
            }
            // Same round trip as getVersion. A failure returns -1 and leaves deviceInfo as passed.
            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(deviceInfo));
            Marshal.StructureToPtr(deviceInfo, ptr, true);
            int status = ValrodorHawkNativeMethodsImpl.valrodorGetCurrentDeviceInfo(m_deviceHandle, ptr);
            if ((int)ValrodorHawkStatus.VALRODOR_HAWK_STATUS_OK != status)
            {
                Marshal.FreeHGlobal(ptr);
                return -1;
            }
            deviceInfo = (ValrodorHawkDeviceInfo)Marshal.PtrToStructure(ptr, typeof(ValrodorHawkDeviceInfo));
            Marshal.FreeHGlobal(ptr);
            return (int)ValrodorHawkStatus.VALRODOR_HAWK_STATUS_OK;
        }

        /// <summary>
        /// Reads the lite IR block fresh from the device: fx, fy, cx, cy, k1, k2, p1, p2, k3, at
        /// offsets 0 to 32 in steps of 4. The focal lengths and principal point are halved; the
        /// distortion terms have no unit and are kept as stored.
        /// </summary>
        public override int getCameraIntriscParams(ref ValrodorHawkCameraIntrinsic cameraParams)
        {
            if (IntPtr.Zero == m_deviceHandle)
            {
                return -1;
            }
            // Unlike initParams, this leaves the cached intrinsics untouched, so
            // convertDepthToPointCloud is not affected by it.
            ValrodorHawkDeviceIntrinsicParams pParams = new ValrodorHawkDeviceIntrinsicParams();
            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(pParams));
            Marshal.StructureToPtr(pParams, ptr, true);
            int status = ValrodorHawkNativeMethodsImpl.valrodorGetDeviceIntriscParams(m_deviceHandle, ptr);
            if ((int)ValrodorHawkStatus.VALRODOR_HAWK_STATUS_OK != status)
            {
                Marshal.FreeHGlobal(ptr);
                return -1;
            }
            pParams = (ValrodorHawkDeviceIntrinsicParams) Marshal.PtrToStructure(ptr, typeof(ValrodorHawkDeviceIntrinsicParams));
            Marshal.FreeHGlobal(ptr);
            cameraParams.fxParam = BitConverter.ToSingle(pParams.liteIrIntrinsicParams, 0);
            cameraParams.fyParam = BitConverter.ToSingle(pParams.liteIrIntrinsicParams, 4);
            cameraParams.cxParam = BitConverter.ToSingle(pParams.liteIrIntrinsicParams, 8);
            cameraParams.cyParam = BitConverter.ToSingle(pParams.liteIrIntrinsicParams, 12);
            cameraParams.k1Param = BitConverter.ToSingle(pParams.liteIrIntrinsicParams, 16);
            cameraParams.k2Param = BitConverter.ToSingle(pParams.liteIrIntrinsicParams, 20);
            cameraParams.p1Param = BitConverter.ToSingle(pParams.liteIrIntrinsicParams, 24);
            cameraParams.p2Param = BitConverter.ToSingle(pParams.liteIrIntrinsicParams, 28);
            cameraParams.k3Param = BitConverter.ToSingle(pParams.liteIrIntrinsicParams, 32);
            cameraParams.fxParam = (float) (cameraParams.fxParam / 2.0);
            cameraParams.fyParam = (float) (cameraParams.fyParam / 2.0);
            cameraParams.cxParam = (float) (cameraParams.cxParam / 2.0);
            cameraParams.cyParam = (float) (cameraParams.cyParam / 2.0);
            return (int)ValrodorHawkStatus.VALRODOR_HAWK_STATUS_OK;
        }

        /// <summary>
        /// Returns the raw block with no halving, unlike getCameraIntriscParams and initParams.
        /// </summary>
        public override int getDeviceIntriscParams(ref ValrodorHawkDeviceIntrinsicParams pParams)
        {
            if (IntPtr.Zero == m_deviceHandle)
            {
                return -1;
            }
            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(pParams));
            Marshal.StructureToPtr(pParams, ptr, true);
            int status = ValrodorHawkNativeMethodsImpl.valrodorGetDeviceIntriscParams(m_deviceHandle, ptr);
            if ((int)ValrodorHawkStatus.VALRODOR_HAWK_STATUS_OK != status)
            {
                Marshal.FreeHGlobal(ptr);
                return -1;
            }
            pParams = (ValrodorHawkDeviceIntrinsicParams)Marshal.PtrToStructure(ptr, typeof(ValrodorHawkDeviceIntrinsicParams));
            Marshal.FreeHGlobal(ptr);
            return (int)ValrodorHawkStatus.VALRODOR_HAWK_STATUS_OK;
        }

        public override int setStreamMirror(bool bNeedMirror)
        {
            if (IntPtr.Zero == m_deviceHandle)
            {
                return -1;
            }
            // The bool becomes 1 or 0 for the native call, and the on/off setters below use the
            // same mapping.
            uint iMirrorType = (uint) (bNeedMirror ? 1 : 0);
            int status = ValrodorHawkNativeMethodsImpl.valrodorSetStreamMirror(m_deviceHandle, iMirrorType);
            return status;
        }

        public override int setRegistrationEnable(bool bEnable)
        {
            if (IntPtr.Zero == m_deviceHandle)
            {
                return -1;
            }
            uint iEnable = (uint) (bEnable ? 1 : 0);
            int status = ValrodorHawkNativeMethodsImpl.valrodorEnableRegistration(m_deviceHandle, iEnable);
            // mbRegisEnable follows the device only when the native call reports OK, so a failed
            // toggle keeps convertDepthToPointCloud on the previous intrinsics.
            if ((int)ValrodorHawkStatus.VALRODOR_HAWK_STATUS_OK == status)
            {
                this.mbRegisEnable = bEnable;
            }
            return status;
        }

        public override int setDenoiseStatus(bool bEnable)
        {
            if (IntPtr.Zero == m_deviceHandle)
            {
                return -1;
            }
            uint iEnable = (uint)(bEnable ? 1 : 0);
            int status = ValrodorHawkNativeMethodsImpl.valrodorSetDenoise(m_deviceHandle, iEnable);
            return status;
        }

        public override int setFillHoleStatus(bool bEnable)
        {
            if (IntPtr.Zero == m_deviceHandle)
            {
                return -1;
            }
            uint iEnable = (uint)(bEnable ? 1 : 0);
            int status = ValrodorHawkNativeMethodsImpl.valrodorSetFilleHole(m_deviceHandle, iEnable);
            return status;
        }

        public override int setTemperatureCompensationEnable(bool bEnable)
        {
            if (IntPtr.Zero == m_deviceHandle)
            {
                return -1;
            }
            uint iEnable = (uint)(bEnable ? 1 : 0);
            int status = ValrodorHawkNativeMethodsImpl.valrodorEnableTemperarureCompensation(m_deviceHandle, iEnable);
            return status;
        }

        public override int enableColorAutoExposure()
        {
            if (IntPtr.Zero == m_deviceHandle)
            {
                return -1;
            }
            int status = ValrodorHawkNativeMethodsImpl.valrodorRecoveryColorAE(m_deviceHandle);
            return status;
        }

        public override int setColorExposureGain(uint exposureTime, uint gain)
        {
            if (IntPtr.Zero == m_deviceHandle)
            {
                return -1;
            }
            // exposureTime and gain are passed through unchanged; no range is checked on this
            // side, and the same holds for the depth exposure, gain and current setters.
            int status = ValrodorHawkNativeMethodsImpl.valrodorSetColorExposureGain(m_deviceHandle, exposureTime, gain);
            return status;
        }

        public override int setDepthAEStatus(bool bEnable)
        {
            if (IntPtr.Zero == m_deviceHandle)
            {
                return -1;
            }
            uint iEnable = (uint)(bEnable ? 1 : 0);
            int status = ValrodorHawkNativeMethodsImpl.valrodorSetDepthAE(m_deviceHandle, iEnable);
            return status;
        }

        public override int enableDeviceSlaveMode(bool bEnable)
        {
            if (IntPtr.Zero == m_deviceHandle)
            {
                return -1;
            }
            uint iEnable = (uint)(bEnable ? 1 : 0);
            int status = ValrodorHawkNativeMethodsImpl.valrodorEnableSlaveMode(m_deviceHandle, iEnable);
            return status;
        }

        public override int getDeviceMasterSlaveMode(ref uint mode)
        {
            if (IntPtr.Zero == m_deviceHandle)
            {
                return -1;
            }
            uint iMode = 0;
            int status = ValrodorHawkNativeMethodsImpl.valrodorGetMasterSlaveMode(m_deviceHandle, ref iMode);
            // mode is written even when the status is not OK; it is then 0 unless the native call
            // wrote iMode.
            mode = iMode;
            return status;
        }

        public override int setDepthExposure(uint exposureTime)
        {
            if (IntPtr.Zero == m_deviceHandle)
            {
                return -1;
            }
            int status = ValrodorHawkNativeMethodsImpl.valrodorSetDepthExposure(m_deviceHandle, exposureTime);
            return status;
        }

        public override int setDepthGain(uint gain)
        {
            if (IntPtr.Zero == m_deviceHandle)
            {
                return -1;
            }
            int status = ValrodorHawkNativeMethodsImpl.valrodorSetDepthGain(m_deviceHandle, gain);
            return status;
        }

        public override int setDepthElectricCurrent(uint value)
        {
            if (IntPtr.Zero == m_deviceHandle)
            {
                return -1;
            }
            int status = ValrodorHawkNativeMethodsImpl.valrodorSetDepthElectricCurrent(m_deviceHandle, value);
            return status;
        }

        public override int setDepthCloseRangeDefaultGainAndExposure()
        {
            if (IntPtr.Zero == m_deviceHandle)
            {
                return -1;
            }
            // No values are passed; only the device handle goes to the native call.
            int status = ValrodorHawkNativeMethodsImpl.valrodorSetDepthDefaultGainExposure(m_deviceHandle);
            return status;
        }

        public override int setFrameSync(bool bEnable)
        {
            if (IntPtr.Zero == m_deviceHandle)
            {
                return -1;
            }
            uint iEnable = (uint)(bEnable ? 1 : 0);
            int status = ValrodorHawkNativeMethodsImpl.valrodorSetFrameSync(m_deviceHandle, iEnable);
            return status;
        }

        public override int setSystemClock()
        {
            if (IntPtr.Zero == m_deviceHandle)
            {
                return -1;
            }
            // No time value comes from the caller; only the device handle is passed.
            int status = ValrodorHawkNativeMethodsImpl.valrodorSetSystemClock(m_deviceHandle);
            return status;
        }
        /// <summary>
        /// Static, so startStreams, stopStreams and setFrameMode are serialized across all device
        /// instances in the process, not just per device. The other methods take no lock.
        /// </summary>
        private static System.Object Singleton_Lock = new System.Object();
        /// <summary>
        /// Zero means the device is closed. Most public methods test it first and return -1.
        /// </summary>
        IntPtr m_deviceHandle = IntPtr.Zero;
        /// <summary>
        /// Zero means the stream is not open. These handles are set by startStreams and cleared by
        /// stopStreams, stopAllStreams or a failed open.
        /// </summary>
        IntPtr m_pDepthStream = IntPtr.Zero;
        IntPtr m_pColorStream = IntPtr.Zero;
        IntPtr m_pIRStream = IntPtr.Zero;
        IntPtr m_pLightIRStream = IntPtr.Zero;
        /// <summary>
        /// Each record needs its stream handle; stopStreams and stopAllStreams stop the record
        /// before closing its stream.
        /// </summary>
        IntPtr m_pColorStreamRecord = IntPtr.Zero;
        IntPtr m_pDepthStreamRecord = IntPtr.Zero;

        int m_vendorId = 0;
        int m_productId = 0;
        int m_fd = 0;
        String m_strDeviceUri;
        /// <summary>
        /// The stream flags that opened successfully in the last startStreams call. It is
        /// compared against that call's request.
        /// </summary>
        uint m_iSetFrameFlag = 0;
        /// <summary>
        /// Halved intrinsics cached by initParams; the depth set comes from the lite IR block.
        /// </summary>
        ValrodorHawkCameraIntrinsic mDepthIntrinsic;
        ValrodorHawkCameraIntrinsic mColorIntrinsic;
        /// <summary>
        /// Selects which intrinsic set convertDepthToPointCloud uses; it is reset by Open and set
        /// by a successful setRegistrationEnable.
        /// </summary>
        bool mbRegisEnable = false;
    }
}
