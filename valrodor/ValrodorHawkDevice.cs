/*
 * Declares what a caller can do with an opened camera: choose and start streams, pick frame modes,
 * read and release frames, record, build point clouds, read calibration and device data, and
 * change sensor settings. A caller starts a stream before reading or recording it and hands each
 * frame it reads back to releaseFrame. ValrodorHawkContext.closeDevice stops the streams and
 * closes the device.
 */
using System;
using System.Collections.Generic;

namespace valrodor
{
    /// <summary>
    /// A camera as ValrodorHawkContext.openDevice hands it out. Methods that return int give 0
    /// on success and a non-zero status otherwise.
    /// </summary>
    public abstract class ValrodorHawkDevice
    {
        public abstract int setStreamFlagMode(ValrodorHawkStreamFlagMode flagMode);

        /// <summary>
        /// streamFlags is a combination of ValrodorHawkStreamFlagMode bits.
        /// </summary>
        public abstract int startStreams(int streamFlags);

        /// <summary>
        /// Takes the same flag bits as startStreams; the tests expect a stream that is not running
        /// to be refused.
        /// </summary>
        public abstract int stopStreams(int streamFlags);

        /// <summary>
        /// The tests expect this to be refused until the stream has been started. Each frame read
        /// afterwards is written to the file as a 32-byte RecordDataHeadInfo followed by the
        /// frame's bytes.
        /// </summary>
        public abstract int startRecord(ValrodorHawkStreamType streamType, String recordFileName);

        /// <summary>
        /// The tests expect -1 when no recording of that stream is running.
        /// </summary>
        public abstract int stopRecord(ValrodorHawkStreamType streamType);

        public abstract List<ValrodorHawkStreamFrameMode> getSupportFrameModes(ValrodorHawkStreamType streamType);

        public abstract int setFrameMode(ValrodorHawkStreamType streamType, ValrodorHawkStreamFrameMode frameMode);

        /// <summary>
        /// Reports the mode last set by setFrameMode; IR and light IR frames are sized by the depth
        /// stream's mode.
        /// </summary>
        public abstract int getCurrentFrameMode(ValrodorHawkStreamType streamType, ref ValrodorHawkStreamFrameMode frameMode);

        /// <summary>
        /// Each frame read must be handed back to releaseFrame. timeout is in milliseconds.
        /// </summary>
        public abstract int readColorFrame(ref ValrodorHawkFrame pFrame, int timeout = 30);

        public abstract int readDepthFrame(ref ValrodorHawkFrame pFrame, int timeout = 30);

        public abstract int readIrFrame(ref ValrodorHawkFrame pFrame, int timeout = 30);

        public abstract int readLightIrFrame(ref ValrodorHawkFrame pFrame, int timeout = 30);

        /// <summary>
        /// The tests expect null to be refused with -1.
        /// </summary>
        public abstract int releaseFrame(ValrodorHawkFrame pFrame);

        /// <summary>
        /// pointCloud needs one element for each pixel of the depth frame.
        /// </summary>
        public abstract int convertDepthToPointCloud(ValrodorHawkFrame pFrame, float factor, ValrodorHawkPoint3D[] pointCloud);

        public abstract int getVersion(ref ValrodorHawkVersions version);

        public abstract int getCurrentDeviceInfo(ref ValrodorHawkDeviceInfo deviceInfo);

        /// <summary>
        /// fx, fy, cx and cy are half the values in the device's light IR block; the distortion
        /// terms are taken from the block unchanged.
        /// </summary>
        public abstract int getCameraIntriscParams(ref ValrodorHawkCameraIntrinsic cameraParams);

        public abstract int getDeviceIntriscParams(ref ValrodorHawkDeviceIntrinsicParams pParams);

        public abstract int setStreamMirror(bool bNeedMirror);

        public abstract int setRegistrationEnable(bool bEnable);

        public abstract int setDenoiseStatus(bool bEnable);

        public abstract int setFillHoleStatus(bool bEnable);

        public abstract int setTemperatureCompensationEnable(bool bEnable);

        public abstract int enableColorAutoExposure();

        public abstract int setColorExposureGain(uint exposureTime, uint gain);

        public abstract int setDepthAEStatus(bool bEnable);

        public abstract int enableDeviceSlaveMode(bool bEnable);

        /// <summary>
        /// Reads 1 while slave mode is enabled and 0 once it is disabled.
        /// </summary>
        public abstract int getDeviceMasterSlaveMode(ref uint mode);

        public abstract int setDepthExposure(uint exposureTime);

        public abstract int setDepthGain(uint gain);

        public abstract int setDepthElectricCurrent(uint value);

        public abstract int setDepthCloseRangeDefaultGainAndExposure();

        public abstract int setFrameSync(bool bEnable);

        public abstract int setSystemClock();
    }
}
