using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace valrodor
{
    /// <summary>
    /// One context for the process over the native library: it lists the devices and opens and
    /// closes them.
    /// </summary>
    public class ValrodorHawkContext
    {
        private static ValrodorHawkContext s_context = null;
        /// <summary>
        /// Keeps the delegate handed to the native library alive until the context is destroyed.
        /// </summary>
        private static ValrodorHawkDeviceStateCallback s_deviceStateCallback = null;

        private ValrodorHawkContext()
        {
        }

        /// <summary>
        /// Initialises the native library on the first call and returns the same context until
        /// destroyValrodorContext. Returns null when the initialisation fails.
        /// </summary>
        public static ValrodorHawkContext getValrodorContext()
        {
            if (null == s_context)
            {
                if ((int)ValrodorHawkStatus.VALRODOR_HAWK_STATUS_OK != ValrodorHawkNativeMethodsImpl.valrodorInit())
                {
                    return null;
                }
                s_context = new ValrodorHawkContext();
            }
            return s_context;
        }

        public static void destroyValrodorContext()
        {
            if (null == s_context)
            {
                return;
            }
            ValrodorHawkNativeMethodsImpl.valrodorRelease();
            s_deviceStateCallback = null;
            s_context = null;
        }

        public int SetDeviceStateCallback(ValrodorHawkDeviceStateCallback callback)
        {
            s_deviceStateCallback = callback;
            return ValrodorHawkNativeMethodsImpl.valrodorSetDeviceStateCallback(callback);
        }

        /// <summary>
        /// An empty list when the native call fails or finds no device.
        /// </summary>
        public List<ValrodorHawkDeviceInfo> getDeviceList()
        {
            List<ValrodorHawkDeviceInfo> deviceList = new List<ValrodorHawkDeviceInfo>();
            IntPtr ptDevices = IntPtr.Zero;
            int deviceCount = 0;
            int status = ValrodorHawkNativeMethodsImpl.valrodorGetDeviceList(ref ptDevices, ref deviceCount);
            if ((int)ValrodorHawkStatus.VALRODOR_HAWK_STATUS_OK != status)
            {
                return deviceList;
            }
            int infoSize = Marshal.SizeOf(typeof(ValrodorHawkDeviceInfo));
            for (int i = 0; i < deviceCount; ++i)
            {
                deviceList.Add((ValrodorHawkDeviceInfo)Marshal.PtrToStructure(new IntPtr(ptDevices.ToInt64() + infoSize * i), typeof(ValrodorHawkDeviceInfo)));
            }
            return deviceList;
        }

        /// <summary>
        /// Returns the opened device, or null when it cannot be opened.
        /// </summary>
        public ValrodorHawkDevice openDevice(ValrodorHawkDeviceInfo info)
        {
            ValrodorHawkDeviceImpl device = new ValrodorHawkDeviceImpl(info);
            if ((int)ValrodorHawkStatus.VALRODOR_HAWK_STATUS_OK != device.Open())
            {
                return null;
            }
            return device;
        }

        /// <summary>
        /// Stops the device's streams and closes it. Returns -1 for a device this context did not
        /// open.
        /// </summary>
        public int closeDevice(ValrodorHawkDevice device)
        {
            ValrodorHawkDeviceImpl deviceImpl = device as ValrodorHawkDeviceImpl;
            if (null == deviceImpl)
            {
                return -1;
            }
            return deviceImpl.Close();
        }
    }
}
