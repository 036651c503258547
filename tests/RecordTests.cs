/*
 * Checks stream recording. Frames read while recording land in the record file in read order, each
 * behind a 32-byte RecordDataHeadInfo, and PreView plays that file back with red and green where
 * they were recorded. RecordColourFrames drives the device the way the form does and returns
 * copies of the frames it read. The other tests read that file back or show PreView from it, so
 * they rely on the record folder the base class creates.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using HawkDepthView_WinForm;
using valrodor;
using Xunit;

namespace HawkDepthView.Tests
{
    public class RecordTests : StandInDevice
    {
        /// <summary>
        /// The doubled separator names the same file as record/recordColor.bin in the working
        /// folder.
        /// </summary>
        private const string RecordFile = "record//recordColor.bin";

        /// <summary>
        /// Starts the colour stream as the form does and records the frames of count reads.
        /// </summary>
        private List<byte[]> RecordColourFrames(int count)
        {
            OpenFirstDevice();
            Assert.Equal(0, device.startStreams((int)ValrodorHawkStreamType.VALRODOR_HAWK_COLOR_STREAM));
            Assert.Equal(0, device.startRecord(ValrodorHawkStreamType.VALRODOR_HAWK_COLOR_STREAM, RecordFile));
            List<byte[]> frames = new List<byte[]>();
            while (frames.Count < count)
            {
                ValrodorHawkFrame frame = null;
                // Reads that time out are retried, so the list ends with exactly count frames;
                // each frame's bytes are copied out before the frame is released.
                if (device.readColorFrame(ref frame, 100) == 0)
                {
                    byte[] data = new byte[frame.getDataSize()];
                    frame.getData(data, data.Length);
                    frames.Add(data);
                    device.releaseFrame(frame);
                }
            }
            Assert.Equal(0, device.stopRecord(ValrodorHawkStreamType.VALRODOR_HAWK_COLOR_STREAM));
            // A second stopRecord finds no recording running and gives -1.
            Assert.Equal(-1, device.stopRecord(ValrodorHawkStreamType.VALRODOR_HAWK_COLOR_STREAM));
            return frames;
        }

        [Fact]
        public void ARecordingHoldsEachFrameReadWhileRecording()
        {
            List<byte[]> frames = RecordColourFrames(3);
            // Read back the way PreView reads it.
            List<byte[]> recorded = new List<byte[]>();
            // 32 bytes: six uints, then a ulong at offset 24.
            int headSize = Marshal.SizeOf(typeof(RecordDataHeadInfo));
            IntPtr headPtr = Marshal.AllocHGlobal(headSize);
            using (BinaryReader reader = new BinaryReader(new FileStream(RecordFile, FileMode.Open)))
            {
                // PeekChar gives -1 at the end of the file; before that it looks at the first byte
                // of the next header, the stream type.
                while (reader.PeekChar() > -1)
                {
                    Marshal.Copy(reader.ReadBytes(headSize), 0, headPtr, headSize);
                    RecordDataHeadInfo head = (RecordDataHeadInfo)Marshal.PtrToStructure(headPtr, typeof(RecordDataHeadInfo));
                    // Each header must give 400 × 640 and 768000 data bytes, three per pixel.
                    Assert.Equal(new uint[] { 400, 640, 400 * 640 * 3 }, new[] { head.width, head.height, head.dataSize });
                    recorded.Add(reader.ReadBytes((int)head.dataSize));
                }
            }
            Marshal.FreeHGlobal(headPtr);
            // Equal lists show that each frame read was written once and in order, with nothing
            // between the frames.
            Assert.Equal(frames, recorded);
        }

        [Fact]
        public void PreViewPlaysTheRecordingBackInItsColours()
        {
            byte[] first = RecordColourFrames(10)[0];
            PreView preView = new PreView();
            preView.updateSize(400, 640);
            preView.Show();
            PictureBox picture = preView.Controls.OfType<PictureBox>().Single();
            PumpUntil(() => picture.Image != null);
            // Red and green stay put from frame to frame; a recording shown with R and B in the
            // recorded order would show the moving blue as red.
            foreach (Point p in new[] { new Point(399, 0), new Point(0, 639), new Point(200, 300) })
            {
                Color shown = ((Bitmap)picture.Image).GetPixel(p.X, p.Y);
                // RGB888 stores r first, so for (200, 300) red is at byte (300 × 400 + 200) × 3 =
                // 360600 and green at the next byte.
                int offset = (p.Y * 400 + p.X) * 3;
                Assert.Equal(new[] { first[offset], first[offset + 1] }, new[] { shown.R, shown.G });
            }
        }

        [Fact]
        public void PreViewWithoutARecordingStaysBlank()
        {
            StringWriter output = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(output);
            PreView preView = new PreView();
            preView.Show();
            // The fresh working folder holds no recording, so PreView reports this on the console;
            // the test waits for that message before checking the picture.
            PumpUntil(() => output.ToString().Contains("Cannot open file."));
            Console.SetOut(console);
            Assert.Null(preView.Controls.OfType<PictureBox>().Single().Image);
        }

        [Fact]
        public void RecordingNeedsAnOpenStreamAndAWritableFile()
        {
            OpenFirstDevice();
            Assert.Equal(-1, device.startRecord(ValrodorHawkStreamType.VALRODOR_HAWK_COLOR_STREAM, RecordFile));
            Assert.Equal(-1, device.stopRecord(ValrodorHawkStreamType.VALRODOR_HAWK_COLOR_STREAM));
            Assert.Equal(0, device.startStreams((int)ValrodorHawkStreamType.VALRODOR_HAWK_COLOR_STREAM));
            // A path inside a missing folder cannot be created, so recording is refused even
            // though the stream is open.
            Assert.NotEqual(0, device.startRecord(ValrodorHawkStreamType.VALRODOR_HAWK_COLOR_STREAM, "no-such-folder/recordColor.bin"));
        }
    }
}
