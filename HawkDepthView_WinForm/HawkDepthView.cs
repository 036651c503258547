/*
 * Shows a live color stream from the first Hawk device found and lets the user save frames and
 * record the stream to a file. Load opens the device, reads the current frame mode into mWidth and
 * mHeight, starts the color stream and then the render thread. The render thread reads frames,
 * copies their bytes into two pixel arrays, writes a BMP when the Save button has set
 * mbSavePicture, and hands each frame to the UI thread. The record buttons write to the file that
 * PreView plays back in a modal window, and both forms draw through showImage24. Closing stops the
 * render loop, then the stream, the device and the context.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using valrodor;

namespace HawkDepthView_WinForm
{
    public partial class HawkDepthView : Form
    {
        /// <summary>
        /// Byte count of the last frame read, set by renderImage and passed to getData as the
        /// amount to copy.
        /// </summary>
        private int mDatasize = 0;
        /// <summary>
        /// Sized for 1920x1080 at 3 bytes per pixel, matching the pixel arrays below.
        /// </summary>
        private byte[] pixelData = new byte[1920 * 1080 * 3];
        /// <summary>
        /// Staging buffer for takePhoto, holding pixels in BMP row and byte order before they are
        /// written to disk.
        /// </summary>
        private byte[] g_bmpColor = new byte[1920 * 1080 * 3];
        /// <summary>
        /// Pixel array used as the source for saved BMP files.
        /// </summary>
        private RGB888[] mRGB888Color = new RGB888[1920 * 1080];
        /// <summary>
        /// Pixel array drawn on screen; renderImage fills it with the same byte mapping as
        /// mRGB888Color.
        /// </summary>
        private BGR888[] mBGR888Color = new BGR888[1920 * 1080];
        /// <summary>
        /// Replaced in Load by the device's current color resolution, before the render thread
        /// starts.
        /// </summary>
        private int mWidth = 400;   //default width
        private int mHeight = 640;  //default height
        /// <summary>
        /// Background thread running renderImage; it calls into the UI only through Invoke.
        /// </summary>
        private Thread renderImageThread;
        private ValrodorHawkContext mContext = null;
        private ValrodorHawkDevice mDevice = null;

        /// <summary>
        /// Loop condition for renderImage; cleared in FormClosing to end the loop.
        /// </summary>
        private bool bDisplayImage = true;
        /// <summary>
        /// Address of the first element of mBGR888Color, refreshed on each updateImage call.
        /// </summary>
        private IntPtr inp = IntPtr.Zero;

        /// <summary>
        /// Registered in Load as the device state callback; it only logs connects and disconnects,
        /// so a disconnect does not stop the render thread.
        /// </summary>
        public static void OnDeviceStatusChangeCallBack(String Uri, ValrodorHawkDeviceStatus state)
        {
            if (state == ValrodorHawkDeviceStatus.ValrodorHawkDeviceDisconnected)
            {
                Console.WriteLine("Disconnect Uri");
            }
            else if (state == ValrodorHawkDeviceStatus.ValrodorHawkDeviceConnected)
            {
                Console.WriteLine("Connect Uri ");
            }
        }


        
        //takePhoto
        private bool mbSavePicture = false;
        /// <summary>
        /// Appended to each saved file name and raised after every save, so successive saves go to
        /// Color_0.bmp, Color_1.bmp and so on in the working directory.
        /// </summary>
        private int bmpIndex = 0;
        /// <summary>
        /// Writes one 24-bit uncompressed BMP and returns 0, or -1 if the file cannot be created or
        /// written; it is called from the render thread and reuses g_bmpColor.
        /// </summary>
        public int takePhoto(string imageName, int index, RGB888[] pSrcFrameData, uint width, uint height)
        {
            string picName = string.Format("{0}_{1}.bmp", imageName, index);

            BMPHEADER head;
            uint size = width * height;
            head.bfReserved1 = 0;
            head.bfReserved2 = 0;
            head.bfType = 0x4D42;
            // 54 is the 14-byte file header plus the 40-byte info header, so pixel data starts
            // right after them; at 400x640 bfSize is 768000 + 54.
            head.bfOffBits = 54;
            head.bfSize = size * 3 + head.bfOffBits;

            BMPINFO info;
            info.biSize = 40;
            info.biWidth = width;
            info.biHeight = height;
            info.biPlanes = 1;
            info.biBitCount = 24;
            info.biCompression = 0;
            info.biSizeImage = size * 3;
            info.biXPelsPerMeter = 0;
            info.biYPelsPerMeter = 0;
            info.biClrUsed = 0;
            info.biClrImportant = 0;

            uint curWidthIndexA = 0;
            uint curWidthIndexB = 0;
            // BMP rows are stored bottom-up, so output row h takes source row height-h-1; with
            // height 640, row 0 is filled from row 639.
            for (uint h = 0; h < height; h++)
            {
                curWidthIndexA = h * width;
                curWidthIndexB = (height - h - 1) * width;
                for (var w = 0; w < width; w++)
                {
                    // Each pixel is written as b, g, r, the byte order a 24-bit BMP expects.
                    g_bmpColor[((curWidthIndexA + w) * 3) + 0] = pSrcFrameData[curWidthIndexB + w].b;
                    g_bmpColor[((curWidthIndexA + w) * 3) + 1] = pSrcFrameData[curWidthIndexB + w].g;
                    g_bmpColor[((curWidthIndexA + w) * 3) + 2] = pSrcFrameData[curWidthIndexB + w].r;
                }
            }

            BinaryWriter writer;
            try
            {
                writer = new BinaryWriter(new FileStream(picName, FileMode.Create));
            }
            catch (IOException e)
            {
                Console.WriteLine(e.Message + "\n Cannot create file.");
                return -1;
            }

            byte[] headInfo = new byte[120];
            byte[] colorInfo = new byte[240];

            // Marshal.SizeOf gives the unmanaged size of each header struct, which is the byte
            // count copied from the HGlobal buffer.
            int headLength = Marshal.SizeOf(typeof(BMPHEADER));
            int infoLength = Marshal.SizeOf(typeof(BMPINFO));

            // Each struct is marshaled into unmanaged memory and copied back out as bytes, so the
            // header can be written field by field in its unmanaged layout.
            IntPtr pInfo = Marshal.AllocHGlobal(infoLength);
            Marshal.StructureToPtr(info, pInfo, true);
            Marshal.Copy(pInfo, colorInfo, 0, infoLength);
            Marshal.FreeHGlobal(pInfo);

            IntPtr pHead = Marshal.AllocHGlobal(headLength);
            Marshal.StructureToPtr(head, pHead, true);
            Marshal.Copy(pHead, headInfo, 0, headLength);
            Marshal.FreeHGlobal(pHead);


            try
            {
                // The three writes together emit the first 14 bytes of the marshaled file header,
                // the size of a BMP file header, followed by the 40-byte info header.
                writer.Write(headInfo, 0, 8);
                writer.Write(headInfo, 8, 2);
                writer.Write(headInfo, 10, 4);
                writer.Write(colorInfo, 0, infoLength);
                writer.Write(g_bmpColor, 0, (int)size * 3);
            }
            catch (IOException e)
            {
                Console.WriteLine(e.Message + "\n Cannot write to file.");
                return -1;
            }

            writer.Close();
            return 0;
        }

        public HawkDepthView()
        {
            InitializeComponent();
        }

        private void renderImage()
        {
            ValrodorHawkFrame frame = null;
            // Runs until FormClosing clears bDisplayImage; when no frame arrives, frame stays null
            // and the loop just tries again.
            while (bDisplayImage)
            {
                frame = null;
                // The second argument, 100, is passed to the library as the wait for a frame.
                mDevice.readColorFrame(ref frame, 100);
                if (frame != null)
                {
                    mDatasize = frame.getDataSize();
                    frame.getData(pixelData, mDatasize);
                    // Assumes 3 bytes per pixel. At 1920x1080 this reads all of pixelData.
                    for (int count = 0; count < mWidth * mHeight; count++)
                    {
        
                        mRGB888Color[count].r = pixelData[count * 3 + 0];
                        mRGB888Color[count].g = pixelData[count * 3 + 1];
                        mRGB888Color[count].b = pixelData[count * 3 + 2];


                        mBGR888Color[count].r = pixelData[count * 3 + 0];
                        mBGR888Color[count].g = pixelData[count * 3 + 1];
                        mBGR888Color[count].b = pixelData[count * 3 + 2];
                    }
                    // The frame is handed back to the device once its bytes are in pixelData,
                    // before saving or drawing.
                    mDevice.releaseFrame(frame);
                    frame = null;

                    //save image
                    if (mbSavePicture)
                    {
                        // Cleared before the save, so one Save click writes exactly one file even
                        // though the flag is set on the UI thread.
                        mbSavePicture = false;                        
                        takePhoto("Color", bmpIndex, mRGB888Color, (uint)mWidth, (uint)mHeight);
                        bmpIndex++;
                    }
                    
                    // Invoke runs updateImage on the UI thread and blocks this thread until it
                    // returns, so the next frame is not copied while the current one is being
                    // drawn.
                    this.Invoke(new Action(() => { updateImage(); }));
                }
            }
        }

        private void updateImage()
        {
            // The picture is a copy of the array's pixels, rows of mWidth*3 bytes.
            inp = Marshal.UnsafeAddrOfPinnedArrayElement(mBGR888Color, 0);
            // showImage24 reads mWidth*mHeight pixels starting at this address.
            showImage24(pictureBox1, inp, mWidth, mHeight);
        }

        /// <summary>
        /// Shows a copy of width*height pixels in the byte order of Format24bppRgb, rows of width*3
        /// bytes, and frees the image it replaces. libgdiplus, which draws under Mono, reads a
        /// Format24bppRgb bitmap made over the caller's memory as 4 bytes a pixel and draws no
        /// Format24bppRgb bitmap, so the pixels are copied in through LockBits, which converts.
        /// </summary>
        public static void showImage24(PictureBox pictureBox, IntPtr data, int width, int height)
        {
            // The bitmap is 32bpp but locked as 24bpp, so the locked buffer takes 3-byte pixels
            // and LockBits converts them when unlocked.
            Bitmap bitmap = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
            BitmapData bitmapData = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            // Source rows are packed at width*3 bytes, while destination rows begin at Scan0 plus
            // y*Stride, which can be larger than width*3; at width 400 each row copies 1200 bytes.
            byte[] row = new byte[width * 3];
            for (int y = 0; y < height; y++)
            {
                Marshal.Copy(new IntPtr(data.ToInt64() + y * row.Length), row, 0, row.Length);
                Marshal.Copy(row, 0, new IntPtr(bitmapData.Scan0.ToInt64() + y * bitmapData.Stride), row.Length);
            }
            bitmap.UnlockBits(bitmapData);
            // The old image is disposed only after the PictureBox holds the new one.
            Image previous = pictureBox.Image;
            pictureBox.Image = bitmap;
            if (previous != null)
            {
                previous.Dispose();
            }
        }

        private void HawkDepthView_Load(object sender, EventArgs e)
        {
            int resultCode = 0;
            // Each failed step below logs and returns, leaving later steps undone; FormClosing
            // uses a null mDevice to skip shutdown.
            mContext = ValrodorHawkContext.getValrodorContext();
            if (mContext == null)
            {
                Console.WriteLine("Init Failed");
                return;
            }
            mContext.SetDeviceStateCallback(OnDeviceStatusChangeCallBack);

            List<ValrodorHawkDeviceInfo> deviceList = mContext.getDeviceList();
            if (deviceList.Count <= 0)
            {
                Console.WriteLine("No Device");
                return;
            }
            // Only the first device in the list is opened.
            mDevice = mContext.openDevice(deviceList[0]);
            if (mDevice == null)
            {
                Console.WriteLine("open Device Failed");
                return;
            }

            ValrodorHawkStreamFrameMode mode = new ValrodorHawkStreamFrameMode();
            // The current color mode is read and set back unchanged, then its resolution sizes the
            // pixel loops, the window and the picture box.
            mDevice.getCurrentFrameMode(ValrodorHawkStreamType.VALRODOR_HAWK_COLOR_STREAM, ref mode);
            mDevice.setFrameMode(ValrodorHawkStreamType.VALRODOR_HAWK_COLOR_STREAM, mode);
            mWidth = mode.resolutionX;
            mHeight = mode.resolutionY;

            // The extra width and height leave room for the window frame and the button row above
            // the picture, which starts at y 50.
            this.Size = new Size(mWidth + 25, mHeight + 100);
            pictureBox1.Size = new Size(mWidth, mHeight);

            resultCode = mDevice.startStreams((int)ValrodorHawkStreamType.VALRODOR_HAWK_COLOR_STREAM);
            if (resultCode != 0)
            {
                Console.WriteLine("startStreams Failed");
                return;
            }

            renderImageThread = new Thread(renderImage);
            renderImageThread.Start();
            bDisplayImage = true;
        }

        /// <summary>
        /// Shutdown runs in reverse order of Load: render loop, stream, device, then context.
        /// </summary>
        private void HawkDepthView_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (mDevice == null)
            {
                return;
            }
            bDisplayImage = false;
            if (renderImageThread != null)
            {
                renderImageThread.Abort();
            }

            // Gives the render thread time to leave its loop before the stream is stopped.
            Thread.Sleep(100);

            if (mDevice != null && mDevice.stopStreams((int)ValrodorHawkStreamType.VALRODOR_HAWK_COLOR_STREAM) != 0)
            {
                Console.WriteLine("Stop ColorSensor Failed");
            }

            if (mContext != null && mContext.closeDevice(mDevice) != 0)
            {
                Console.WriteLine("CloseDevice Failed");
            }

            ValrodorHawkContext.destroyValrodorContext();
        }

        /// <summary>
        /// Only sets a flag; the render thread saves the next frame it reads.
        /// </summary>
        private void SavePicture_Click(object sender, EventArgs e)
        {
            mbSavePicture = true;
        }

        private void startRecord_Click(object sender, EventArgs e)
        {
            if (null == mDevice)
            {
                return;
            }
            // Records the color stream to the same relative path that PreView opens for playback.
            if (mDevice.startRecord(ValrodorHawkStreamType.VALRODOR_HAWK_COLOR_STREAM, "record//recordColor.bin") == 0)
            {
                Console.WriteLine("startRecord success!");
            }
            else
            {
                Console.WriteLine("startRecord failed!");
            }
        }

        private void stopRecord_Click(object sender, EventArgs e)
        {
            if (null == mDevice)
            {
                return;
            }
            if (mDevice.stopRecord(ValrodorHawkStreamType.VALRODOR_HAWK_COLOR_STREAM) == 0)
            {
                Console.WriteLine("stopRecord success!");
            }
            else
            {
                Console.WriteLine("stopRecord failed!");
            }
        }

        /// <summary>
        /// Passes the live resolution so playback reads each recorded frame with the same width and
        /// height; ShowDialog blocks until the preview closes, then its form is disposed.
        /// </summary>
        private void preView_Click(object sender, EventArgs e)
        {
            PreView mPreView = new PreView();
            mPreView.updateSize(mWidth, mHeight);
            mPreView.ShowDialog();
            mPreView.Dispose();
        }

    }

    /// <summary>
    /// Plays back the recorded color file in its own window: a background thread reads a header
    /// struct and its pixel bytes per frame, swaps the first and third byte of each pixel, and
    /// draws through showImage24 about every 30 ms.
    /// </summary>
    public class PreView : Form
    {
        private Bitmap mBitmap;
        /// <summary>
        /// Receives each record header's raw bytes, of which mDataHeadSize are used.
        /// </summary>
        byte[] headInfo = new byte[32 + 4];
        /// <summary>
        /// Holds one frame's pixel bytes; it is also the array drawn by updateImage.
        /// </summary>
        byte[] dataInfo = new byte[1920 * 1080 * 3]; 
        private bool bDisplayImage = true;
        private IntPtr inp = IntPtr.Zero;
        /// <summary>
        /// Unmanaged buffer, allocated in Load and freed in FormClosing, through which header bytes
        /// are turned into a RecordDataHeadInfo.
        /// </summary>
        private IntPtr mDataHeadPtr = IntPtr.Zero;
        private Thread renderImageThread;
        private BinaryReader mbinaryRead;
        private int mDataHeadSize;
        private int mWidth = 400;   //default width
        private int mHeight = 640;  //default height

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.PictureBox pictureBox1;

        public PreView()
        {
            InitializeComponent();
        }

        private void renderImage()
        {          
            try
            {
                mbinaryRead = new BinaryReader(new FileStream("record//recordColor.bin", FileMode.Open));
            }
            catch (IOException e)
            {
                Console.WriteLine(e.Message + "\n Cannot open file.");
                return;
            }
            bool bReadFinish = true;
            while (bDisplayImage)
            {
                // PeekChar returns -1 at end of file, which switches the loop to the end-of-data
                // branch.
                if (mbinaryRead.PeekChar() > -1)
                {
                    try
                    {
                        mbinaryRead.Read(headInfo, 0, mDataHeadSize);
                    }
                    catch(IOException e)
                    {
                        Console.WriteLine(e.Message + "\n Cannot read from file.");
                        break;
                    }

                    Marshal.Copy(headInfo, 0, mDataHeadPtr, mDataHeadSize);
                    // dataSize from the header gives how many pixel bytes follow it in the file.
                    RecordDataHeadInfo mHead = (RecordDataHeadInfo)Marshal.PtrToStructure(mDataHeadPtr, typeof(RecordDataHeadInfo));

                    try
                    {
                        mbinaryRead.Read(dataInfo, 0, (int)mHead.dataSize);
                        // Swaps bytes 0 and 2 of each pixel over the whole frame; at 400x640 that
                        // is 768000 bytes.
                        for (int i = 0; i < mWidth * mHeight * 3; i += 3)
                        {
                            //switch  R  and B
                            byte temp = dataInfo[i];
                            dataInfo[i] = dataInfo[i + 2];
                            dataInfo[i + 2] = temp;
                        }
                    }
                    catch (IOException e)
                    {
                        Console.WriteLine(e.Message + "\n Cannot read from file.");
                        break;
                    }

                    
                }
                else
                {
                    // At end of file the frame is cleared once, so the window shows black from
                    // then on while the loop keeps redrawing.
                    if (bReadFinish == true)
                    {
                        bReadFinish = false;
                        for (int i = 0; i < mWidth * mHeight * 3; i++)
                        {
                            dataInfo[i] = 0;
                        }
                    }
                }

                // The image is redrawn every pass, including after the end of the file, and the 30
                // ms sleep sets the playback pace.
                this.Invoke(new Action(() =>
                {
                    updateImage();
                }));

                Thread.Sleep(30);
                
            }
        }

        /// <summary>
        /// Must be called before ShowDialog, because Load sizes the window from these values and
        /// the render thread reads frames at this size.
        /// </summary>
        public void updateSize(int width, int height)
        {
            mWidth = width;
            mHeight = height;        
        }

        private void updateImage()
        {
            inp = Marshal.UnsafeAddrOfPinnedArrayElement(dataInfo, 0);
            HawkDepthView.showImage24(pictureBox1, inp, mWidth, mHeight);
        }

        /// <summary>
        /// The header size and its buffer are set up before the thread starts, because renderImage
        /// uses both from its first read.
        /// </summary>
        private void PreView_Load(object sender, EventArgs e)
        {
            this.Size = new Size(mWidth+20, mHeight+90);
            pictureBox1.Size = new Size(mWidth, mHeight);

            mDataHeadSize = Marshal.SizeOf(typeof(RecordDataHeadInfo));
            mDataHeadPtr = Marshal.AllocHGlobal(mDataHeadSize);

            renderImageThread = new Thread(renderImage);
            renderImageThread.Start();
            bDisplayImage = true;
        }

        /// <summary>
        /// Frees the header buffer and closes the file after the render thread has been stopped.
        /// </summary>
        private void PreView_FormClosing(object sender, FormClosingEventArgs e)
        {
            bDisplayImage = false;
            Thread.Sleep(100);
            renderImageThread.Abort();

            Marshal.FreeHGlobal(mDataHeadPtr);
            if (mbinaryRead != null)
            {
                mbinaryRead.Close();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the picture box at the top left with no margin and hooks the Load and
        /// FormClosing handlers.
        /// </summary>
        private void InitializeComponent()
        {
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.Location = new System.Drawing.Point(0, 0);
            this.pictureBox1.Margin = new System.Windows.Forms.Padding(0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(400, 640);
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // PreView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(404, 641);
            this.Controls.Add(this.pictureBox1);
            this.Name = "PreView";
            this.Text = "PreView";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.PreView_FormClosing);
            this.Load += new System.EventHandler(this.PreView_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
