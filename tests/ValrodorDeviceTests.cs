/*
 * Exercises the operations of ValrodorHawkDevice on the device opened in the constructor: streams
 * alone and together, frame modes, depth recording, point clouds, intrinsics, device information
 * and the sensor settings. Read and CurrentMode assert the status inside the call, so the tests
 * work only with frames and modes. The stream test takes expected frame sizes from the current
 * mode rather than from fixed numbers. The last test closes the device itself and then checks that
 * every call in its list is refused.
 */
using System;
using System.IO;
using System.Linq;
using valrodor;
using Xunit;

namespace HawkDepthView.Tests
{
    public class ValrodorDeviceTests : StandInDevice
    {
        /// <summary>
        /// The stream flags as plain ints, so they can be OR-ed together for startStreams and
        /// compared in Read.
        /// </summary>
        private const int Color = (int)ValrodorHawkStreamFlagMode.VALRODOR_HAWK_COLOR_FLAG;
        private const int Depth = (int)ValrodorHawkStreamFlagMode.VALRODOR_HAWK_DEPTH_FLAG;
        private const int Ir = (int)ValrodorHawkStreamFlagMode.VALRODOR_HAWK_IR_FLAG;
        private const int LightIr = (int)ValrodorHawkStreamFlagMode.VALRODOR_HAWK_LIGHT_IR_FLAG;

        public ValrodorDeviceTests()
        {
            OpenFirstDevice();
        }

        /// <summary>
        /// Any flag other than colour, depth or IR reads a light IR frame; each read waits up to
        /// 200 ms and must succeed.
        /// </summary>
        private ValrodorHawkFrame Read(int streamFlag)
        {
            ValrodorHawkFrame frame = null;
            int status = streamFlag == Color ? device.readColorFrame(ref frame, 200)
                       : streamFlag == Depth ? device.readDepthFrame(ref frame, 200)
                       : streamFlag == Ir ? device.readIrFrame(ref frame, 200)
                       : device.readLightIrFrame(ref frame, 200);
            Assert.Equal(0, status);
            return frame;
        }

        private ValrodorHawkStreamFrameMode CurrentMode(ValrodorHawkStreamType streamType)
        {
            ValrodorHawkStreamFrameMode mode = new ValrodorHawkStreamFrameMode();
            Assert.Equal(0, device.getCurrentFrameMode(streamType, ref mode));
            return mode;
        }

        [Fact]
        public void EachStreamAloneAndAllTogetherGiveFramesOfTheirMode()
        {
            Assert.Equal(0, device.setStreamFlagMode(ValrodorHawkStreamFlagMode.VALRODOR_HAWK_DEPTH_FLAG));
            // Each flag alone, then all four together; the streams of one combination are stopped
            // before the next combination starts.
            foreach (int flags in new[] { Color, Depth, Ir, LightIr, Color | Depth | Ir | LightIr })
            {
                Assert.Equal(0, device.startStreams(flags));
                foreach (int flag in new[] { Color, Depth, Ir, LightIr }.Where(f => (flags & f) != 0))
                {
                    ValrodorHawkFrame frame = Read(flag);
                    // IR and light IR frames take the depth stream's mode; only colour has a mode
                    // of its own.
                    ValrodorHawkStreamFrameMode mode = CurrentMode(flag == Color ? ValrodorHawkStreamType.VALRODOR_HAWK_COLOR_STREAM : ValrodorHawkStreamType.VALRODOR_HAWK_DEPTH_STREAM);
                    // Colour uses 3 bytes per pixel, depth 2 and IR 1, so a 400 × 640 colour frame
                    // holds 768000 bytes.
                    int bytesPerPixel = flag == Color ? 3 : flag == Depth ? 2 : 1;
                    ValrodorHawkPixelType pixelType = flag == Color ? ValrodorHawkPixelType.VALRODOR_HAWK_PIXEL_RGB888
                        : flag == Depth ? ValrodorHawkPixelType.VALRODOR_HAWK_PIXEL_DEPTH_16BIT : ValrodorHawkPixelType.VALRODOR_HAWK_PIXEL_GRAY_8BIT;
                    Assert.Equal(new[] { mode.resolutionX, mode.resolutionY, mode.resolutionX * mode.resolutionY * bytesPerPixel },
                                 new[] { frame.getWidth(), frame.getHeight(), frame.getDataSize() });
                    Assert.Equal(pixelType, frame.getPixelType());
                    byte[] data = new byte[frame.getDataSize()];
                    frame.getData(data, data.Length);
                    // A frame of only zero bytes would mean that no pixel data was copied.
                    Assert.Contains(data, b => b != 0);
                    Assert.Equal(0, device.releaseFrame(frame));
                }
                Assert.Equal(0, device.stopStreams(flags));
            }
        }

        [Fact]
        public void StartStreamsJudgesOnlyTheStreamsItIsAskedFor()
        {
            // Stopping colour and then starting depth alone must succeed: the depth start is
            // judged on the depth flag only.
            Assert.Equal(0, device.startStreams(Color));
            Assert.Equal(0, device.stopStreams(Color));
            Assert.Equal(0, device.startStreams(Depth));
        }

        [Fact]
        public void SetFrameModeChangesTheCurrentModeAndTheNextFrames()
        {
            Assert.All(device.getSupportFrameModes(ValrodorHawkStreamType.VALRODOR_HAWK_COLOR_STREAM),
                       m => Assert.Equal(ValrodorHawkPixelType.VALRODOR_HAWK_PIXEL_RGB888, m.pixelType));
            var depthModes = device.getSupportFrameModes(ValrodorHawkStreamType.VALRODOR_HAWK_DEPTH_STREAM);
            // The point cloud theory below needs a depth mode that is 800 wide.
            Assert.Contains(depthModes, m => m.resolutionX == 800);
            // Picks the last mode whose width differs from the current one, so setFrameMode makes
            // a real change.
            ValrodorHawkStreamFrameMode wanted = depthModes.Last(m => m.resolutionX != CurrentMode(ValrodorHawkStreamType.VALRODOR_HAWK_DEPTH_STREAM).resolutionX);
            Assert.Equal(0, device.setFrameMode(ValrodorHawkStreamType.VALRODOR_HAWK_DEPTH_STREAM, wanted));
            Assert.Equal(wanted, CurrentMode(ValrodorHawkStreamType.VALRODOR_HAWK_DEPTH_STREAM));
            Assert.Equal(0, device.startStreams(Depth));
            ValrodorHawkFrame frame = Read(Depth);
            // Frames read after the change come in the new size.
            Assert.Equal(new[] { wanted.resolutionX, wanted.resolutionY }, new[] { frame.getWidth(), frame.getHeight() });
            device.releaseFrame(frame);
        }

        [Fact]
        public void DepthRecordsLikeColourAndOtherStreamsAreRefused()
        {
            StringWriter output = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(output);
            // Recording a stream that is not running fails and prints a prompt to the console.
            Assert.Equal(-1, device.startRecord(ValrodorHawkStreamType.VALRODOR_HAWK_DEPTH_STREAM, "record//recordDepth.bin"));
            Console.SetOut(console);
            Assert.Contains("please open depth stream first!", output.ToString());

            Assert.Equal(0, device.startStreams(Depth));
            Assert.Equal(0, device.startRecord(ValrodorHawkStreamType.VALRODOR_HAWK_DEPTH_STREAM, "record//recordDepth.bin"));
            int dataSize = 0;
            for (int i = 0; i < 2; i++)
            {
                ValrodorHawkFrame frame = Read(Depth);
                dataSize = frame.getDataSize();
                device.releaseFrame(frame);
            }
            Assert.Equal(0, device.stopRecord(ValrodorHawkStreamType.VALRODOR_HAWK_DEPTH_STREAM));
            // Each record is a 32-byte header plus the frame's bytes, so two frames give 2 × (32 +
            // dataSize); the doubled slash names the same file.
            Assert.Equal(2 * (32 + dataSize), new FileInfo("record/recordDepth.bin").Length);
            // The invalid stream type is refused both when starting and when stopping a recording.
            Assert.Equal(-1, device.startRecord(ValrodorHawkStreamType.VALRODOR_HAWK_INVALID_STREAM, "record//recordIr.bin"));
            Assert.Equal(-1, device.stopRecord(ValrodorHawkStreamType.VALRODOR_HAWK_INVALID_STREAM));
        }

        [Theory]
        // Depth intrinsics at a width used as cached, colour ones doubled, depth ones halved.
        [InlineData(false, 400, 1.0f)]
        [InlineData(true, 800, 2.0f)]
        [InlineData(false, 200, 0.5f)]
        public void PointCloudBackProjectsWithTheIntrinsicsOfRegistrationAndWidth(bool registration, int width, float scale)
        {
            ValrodorHawkDeviceIntrinsicParams raw = new ValrodorHawkDeviceIntrinsicParams();
            Assert.Equal(0, device.getDeviceIntriscParams(ref raw));
            // With registration on, the colour camera's block is used; otherwise the light IR
            // block is used.
            byte[] block = registration ? raw.colorIntrinsicParams : raw.liteIrIntrinsicParams;
            // The cached intrinsics are half the stored ones.
            float[] k = new[] { 0, 4, 8, 12 }.Select(o => BitConverter.ToSingle(block, o) / 2 * scale).ToArray();
            Assert.Equal(0, device.setRegistrationEnable(registration));
            Assert.Equal(0, device.setFrameMode(ValrodorHawkStreamType.VALRODOR_HAWK_DEPTH_STREAM,
                device.getSupportFrameModes(ValrodorHawkStreamType.VALRODOR_HAWK_DEPTH_STREAM).First(m => m.resolutionX == width)));
            Assert.Equal(0, device.startStreams(Depth));
            ValrodorHawkFrame frame = Read(Depth);
            ushort[] depth = new ushort[frame.getWidth() * frame.getHeight()];
            byte[] data = new byte[frame.getDataSize()];
            frame.getData(data, data.Length);
            // Depth is 16 bits per pixel, so the bytes copy straight into one ushort per pixel.
            Buffer.BlockCopy(data, 0, depth, 0, data.Length);
            ValrodorHawkPoint3D[] cloud = new ValrodorHawkPoint3D[depth.Length];
            // The factor 0.001 turns raw depth into z: a raw 1500 becomes z = 1.5.
            Assert.Equal(0, device.convertDepthToPointCloud(frame, 0.001f, cloud));
            device.releaseFrame(frame);
            // Checks the first pixel, a pixel a third of a row past the middle, and the last
            // pixel.
            foreach (int i in new[] { 0, depth.Length / 2 + width / 3, depth.Length - 1 })
            {
                float z = depth[i] * 0.001f;
                Assert.Equal(z, cloud[i].z, 5);
                // Column u = i % width and row v = i / width back-project as (u − cx) · z / fx and
                // (v − cy) · z / fy; for the last pixel u = width − 1 and v = height − 1.
                Assert.Equal((i % width - k[2]) * z / k[0], cloud[i].x, 4);
                Assert.Equal((i / width - k[3]) * z / k[1], cloud[i].y, 4);
            }
        }

        [Fact]
        public void CameraIntrinsicsHalveFocalLengthsAndCentreButKeepDistortion()
        {
            ValrodorHawkDeviceIntrinsicParams raw = new ValrodorHawkDeviceIntrinsicParams();
            ValrodorHawkCameraIntrinsic camera = new ValrodorHawkCameraIntrinsic();
            Assert.Equal(0, device.getDeviceIntriscParams(ref raw));
            Assert.Equal(0, device.getCameraIntriscParams(ref camera));
            // The first four floats, fx, fy, cx and cy, are halved; the five distortion terms are
            // taken as stored.
            float[] expected = Enumerable.Range(0, 9).Select(i => BitConverter.ToSingle(raw.liteIrIntrinsicParams, i * 4) / (i < 4 ? 2 : 1)).ToArray();
            Assert.Equal(expected, new[] { camera.fxParam, camera.fyParam, camera.cxParam, camera.cyParam,
                camera.k1Param, camera.k2Param, camera.p1Param, camera.p2Param, camera.k3Param });
            // Non-zero distortion terms show that they were copied and not left at their defaults.
            Assert.Contains(expected.Skip(4), v => v != 0);
        }

        [Fact]
        public void DeviceInfoAndVersionComeFromTheDevice()
        {
            ValrodorHawkDeviceInfo listed = context.getDeviceList()[0];
            ValrodorHawkDeviceInfo info = new ValrodorHawkDeviceInfo();
            ValrodorHawkVersions version = new ValrodorHawkVersions();
            Assert.Equal(0, device.getCurrentDeviceInfo(ref info));
            // The opened device reports the same info the context listed for it, field for field.
            Assert.Equal(listed, info);
            Assert.Equal(0, device.getVersion(ref version));
            Assert.False(string.IsNullOrEmpty(version.firmwareVersion));
        }

        [Fact]
        public void SettingsAreTakenWhileOpenAndRefusedOnceClosed()
        {
            uint mode = 0;
            ValrodorHawkVersions version = new ValrodorHawkVersions();
            // The lambdas share mode and version with the test, so values written through ref by
            // these calls reach the asserts below.
            Func<int>[] settings =
            {
                () => device.setStreamMirror(true), () => device.setRegistrationEnable(true),
                () => device.setDenoiseStatus(true), () => device.setFillHoleStatus(true),
                () => device.setTemperatureCompensationEnable(true), () => device.enableColorAutoExposure(),
                () => device.setColorExposureGain(100, 2), () => device.setDepthAEStatus(false),
                () => device.enableDeviceSlaveMode(true), () => device.setDepthExposure(200),
                () => device.setDepthGain(3), () => device.setDepthElectricCurrent(5),
                () => device.setDepthCloseRangeDefaultGainAndExposure(), () => device.setFrameSync(true),
                () => device.setSystemClock(), () => device.getDeviceMasterSlaveMode(ref mode),
                () => device.getVersion(ref version),
            };
            // Assert.All runs the calls in order, so getDeviceMasterSlaveMode runs after slave
            // mode is enabled and reads 1.
            Assert.All(settings, setting => Assert.Equal(0, setting()));
            Assert.Equal(1u, mode);
            Assert.Equal(0, device.enableDeviceSlaveMode(false));
            Assert.Equal(0, device.getDeviceMasterSlaveMode(ref mode));
            Assert.Equal(0u, mode);
            // After the close, every call in the list, the getters included, must give -1.
            Assert.Equal(0, context.closeDevice(device));
            Assert.All(settings, setting => Assert.Equal(-1, setting()));
        }
    }
}
