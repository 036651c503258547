/*
 * Drives the viewer form against the device the base class opens, pumping window messages until
 * each check can be made. The tests cover the live picture, the files written by Save clicks and
 * by takePhoto, the release of the device when the form closes, and stream calls made out of order
 * being refused.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using HawkDepthView_WinForm;
using valrodor;
using Xunit;

namespace HawkDepthView.Tests
{
    public class HawkDepthViewTests : StandInDevice
    {
        private static Bitmap Shown(Form form)
        {
            // Single throws unless the form holds exactly one PictureBox; its image stays null
            // until the first frame is shown.
            return (Bitmap)form.Controls.OfType<PictureBox>().Single().Image;
        }

        private static byte[] RedGreen(Color colour)
        {
            return new[] { colour.R, colour.G };
        }

        [Fact]
        public void StartShowsTheLiveColourStreamAtTheModeSize()
        {
            Form form = new HawkDepthView_WinForm.HawkDepthView();
            form.Show();
            PumpUntil(() => Shown(form) != null);
            Assert.Equal(new Size(400, 640), Shown(form).Size);
            // The stand-in's red grows with x and its green with y; its blue moves.
            Assert.Equal(255, Shown(form).GetPixel(399, 0).R);
            Assert.Equal(new byte[] { 0, 255 }, RedGreen(Shown(form).GetPixel(0, 639)));
            int blue = Shown(form).GetPixel(0, 0).B;
            // Waiting for the blue at (0, 0) to change shows that frames keep arriving after the
            // first one.
            PumpUntil(() => Shown(form).GetPixel(0, 0).B != blue);
        }

        [Fact]
        public void EachSaveClickWritesTheNextColourBitmap()
        {
            Form form = new HawkDepthView_WinForm.HawkDepthView();
            form.Show();
            Button save = form.Controls.OfType<Button>().Single(b => b.Text == "Save");
            save.PerformClick();
            // The click is handled through pumped messages, so the test waits for the file;
            // numbering starts at 0 and rises by one per click.
            PumpUntil(() => File.Exists("Color_0.bmp"));
            save.PerformClick();
            PumpUntil(() => File.Exists("Color_1.bmp"));
            form.Close();
            // Bitmap keeps its file open until it is disposed, so the using block lets Dispose
            // delete the working folder afterwards.
            using (Bitmap saved = new Bitmap("Color_0.bmp"))
            {
                Assert.Equal(new Size(400, 640), saved.Size);
                Assert.Equal(new byte[] { 0, 255 }, RedGreen(saved.GetPixel(0, 639)));
            }
        }

        [Fact]
        public void TakePhotoWritesA24BitBottomUpBgrBitmap()
        {
            RGB888[] pixels = new RGB888[4 * 2];
            for (int i = 0; i < pixels.Length; i++)
            {
                pixels[i].r = (byte)(10 + i);
                pixels[i].g = (byte)(100 + i);
                pixels[i].b = (byte)(200 + i);
            }
            // Returns 0 and names the file from the prefix and the index, here Photo_3.bmp. A row
            // of 4 pixels takes 12 bytes, a multiple of 4, so no row padding is added to the 24
            // data bytes.
            Assert.Equal(0, new HawkDepthView_WinForm.HawkDepthView().takePhoto("Photo", 3, pixels, 4, 2));
            byte[] file = File.ReadAllBytes("Photo_3.bmp");
            Assert.Equal(54 + 24, file.Length);
            Assert.Equal(new byte[] { (byte)'B', (byte)'M' }, file.Take(2));
            // Offset 6 reads both reserved fields as one zero; 54 is 14 header bytes plus 40 info
            // bytes, and 78 is 54 plus 4 × 2 × 3.
            Assert.Equal(new uint[] { 78, 0, 54, 40, 4, 2 }, new[] { 2, 6, 10, 14, 18, 22 }.Select(o => BitConverter.ToUInt32(file, o)));
            Assert.Equal(new ushort[] { 1, 24 }, new[] { 26, 28 }.Select(o => BitConverter.ToUInt16(file, o)));
            Assert.Equal(new uint[] { 0, 24, 0, 0, 0, 0 }, new[] { 30, 34, 38, 42, 46, 50 }.Select(o => BitConverter.ToUInt32(file, o)));
            // The bottom row (source pixels 4 to 7) comes first, each pixel as B, G, R.
            byte[] expected = new[] { 4, 5, 6, 7, 0, 1, 2, 3 }.SelectMany(i => new[] { pixels[i].b, pixels[i].g, pixels[i].r }).ToArray();
            Assert.Equal(expected, file.Skip(54));
        }

        [Fact]
        public void ClosingTheWindowClosesTheDeviceAndTheContext()
        {
            HawkDepthView_WinForm.HawkDepthView form = new HawkDepthView_WinForm.HawkDepthView();
            form.Show();
            PumpUntil(() => Shown(form) != null);
            form.Close();
            Assert.True(form.IsDisposed);
            // The stand-in opens its device once at a time: it opens again only once closed.
            OpenFirstDevice();
        }

        [Fact]
        public void StreamCallsRefuseWhatIsNotThere()
        {
            OpenFirstDevice();
            ValrodorHawkFrame frame = null;
            // With no stream started, a read fails. Zero flags, the flag value 16, stopping an
            // unstarted stream and releasing null are also refused, and opening the already open
            // device again gives null.
            Assert.Equal(-1, device.readColorFrame(ref frame));
            Assert.Equal(-1, device.startStreams(0));
            Assert.Equal(-1, device.startStreams(16));
            Assert.Equal(-1, device.stopStreams((int)ValrodorHawkStreamType.VALRODOR_HAWK_COLOR_STREAM));
            Assert.Equal(-1, device.releaseFrame(null));
            Assert.Null(context.openDevice(context.getDeviceList()[0]));
        }
    }
}
