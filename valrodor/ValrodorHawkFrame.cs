/*
 * Base frame type whose virtual getters report an empty frame: zero sizes, zero pointers and the
 * invalid pixel type, while getData copies nothing. ValrodorHawkFrameImpl overrides them with
 * values read from a native frame, and the device's read methods return that subclass.
 */
using System;

namespace valrodor
{
    //请注意不同的帧 可能数据大小不同 
    //例如要获取深度帧RGB帧的长宽 通过  int getWidth();  int getHeight();  
    //不要通过  int getDataSize();计算得到
    public class ValrodorHawkFrame
    {
        public ValrodorHawkFrame()
        {
        }
        public virtual ValrodorHawkPixelType getPixelType()
        {
            return ValrodorHawkPixelType.VALRODOR_HAWK_PIXEL_INVALID_TYPE;
        }

        public virtual int getWidth()
        {
            return 0;
        }

        public virtual int getHeight()
        {
            return 0;
        }

        public virtual int getFps()
        {
            return 0;
        }

        public virtual int getDataSize()
        {
            return 0;
        }

        public virtual ulong getTimeStamp()
        {
            return 0;
        }

        public virtual void getData(byte[] data, int dataSize)
        {
        }

        public virtual IntPtr getDataAddress()
        {
            return IntPtr.Zero;
        }

        public virtual IntPtr getFrameHandle()
        {
            return IntPtr.Zero;
        }
    }
}
