/*
 * Wraps a native frame pointer. The constructor marshals the frame header struct once and copies
 * its width, height, frame rate, size, pixel type and timestamp into fields. The pixel bytes stay
 * in native memory at the data address. The getters return those snapshot values, and getData
 * copies bytes out only when asked.
 */
using System;
using System.Runtime.InteropServices;

namespace valrodor
{
    public class ValrodorHawkFrameImpl : ValrodorHawkFrame
    {
        public ValrodorHawkFrameImpl(IntPtr frameHandle)
        {
            m_frameHandle = frameHandle;
            // The device's readers construct this only with a non-zero pointer that came back with
            // an OK status.
            frame = (ValrodorHawkImageFrame)Marshal.PtrToStructure(frameHandle, typeof(ValrodorHawkImageFrame));
            width = (int)frame.width;
            height = (int)frame.height;
            this.fps = (int) frame.fps;
            this.size = (int) frame.dataSize;
            this.type = frame.type;
            this.pixelType = frame.pixelType;
            this.frameIndex = frame.frameIndex;
            this.timeStamp = frame.timeStamp;
            this.m_dataAddress = frame.pData;
        }

        public override ValrodorHawkPixelType getPixelType()
        {
            return this.pixelType;
        }
        
	    public override int getWidth()
		{
            return this.width;
        }

	    public override int getHeight()
		{
            return this.height;
        }

	    public override int getFps()
		{
            return this.fps;
        }

	    public override int getDataSize()
		{
            return this.size;
        }

	    public override void getData(byte[] data, int dataSize)
	    {
	        // Copies at most the frame's own size, so asking for 100 bytes of a 60-byte frame
	        // copies 60. data must hold at least that many bytes, or Marshal.Copy throws.
	        int iDataSize = (dataSize <= this.size) ? dataSize : this.size;
            Marshal.Copy(m_dataAddress, data, 0, iDataSize);
        }

	    public override IntPtr getDataAddress()
	    {
	        return m_dataAddress;
	    }

	    public override IntPtr getFrameHandle()
	    {
	        return m_frameHandle;
	    }

        public override ulong getTimeStamp()
        {
            return this.timeStamp;
        }

        IntPtr m_dataAddress = IntPtr.Zero;
        IntPtr m_frameHandle = IntPtr.Zero;
        private int depthMode;
        protected ValrodorHawkStreamType type = ValrodorHawkStreamType.VALRODOR_HAWK_INVALID_STREAM;
        int width, height, fps, size;
        ValrodorHawkPixelType pixelType;
        ValrodorHawkImageFrame frame;
        uint frameIndex;
        ulong timeStamp;
    }
}
