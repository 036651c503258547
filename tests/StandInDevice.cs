using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using valrodor;
using Xunit;

// The stand-in plays one device in one process, so no two tests may use it at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HawkDepthView.Tests
{
    /// <summary>
    /// Runs each test in a fresh working folder holding a record folder, as the program's output
    /// folder does. Afterwards it closes the windows left open, the device and the context.
    /// </summary>
    public abstract class StandInDevice : IDisposable
    {
        protected readonly string workFolder = Path.Combine(Path.GetTempPath(), "hawk-tests-" + Guid.NewGuid().ToString("N"));
        private readonly string previousFolder = Directory.GetCurrentDirectory();
        protected ValrodorHawkContext context;
        protected ValrodorHawkDevice device;

        protected StandInDevice()
        {
            Directory.CreateDirectory(Path.Combine(workFolder, "record"));
            Directory.SetCurrentDirectory(workFolder);
        }

        protected void OpenFirstDevice()
        {
            context = ValrodorHawkContext.getValrodorContext();
            device = context.openDevice(context.getDeviceList()[0]);
            Assert.NotNull(device);
        }

        /// <summary>
        /// Lets the windows of this thread handle their messages until done holds.
        /// </summary>
        protected static void PumpUntil(Func<bool> done)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(watch.ElapsedMilliseconds < 10000, "timed out");
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        public void Dispose()
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                form.Close();
            }
            if (device != null)
            {
                context.closeDevice(device);
            }
            ValrodorHawkContext.destroyValrodorContext();
            Directory.SetCurrentDirectory(previousFolder);
            Directory.Delete(workFolder, true);
        }
    }
}
