using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The program's windows share one UI thread and the catalog reads process-wide environment
// variables, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CleanC.Tests
{
    /// <summary>
    /// A folder tree standing in for drive C. Every variable the catalog and the recycle bin read
    /// is pointed into it, so no test ever reaches this machine's own folders or trash.
    /// </summary>
    sealed class Tree : IDisposable
    {
        public readonly string Root;

        [DllImport("libX11.so.6")]
        static extern IntPtr XOpenDisplay(IntPtr name);

        /// <summary>
        /// Under Mono the first display connection, made by WinForms' one-time start-up, now and
        /// then fails, and that failure is kept for the whole run. Every test builds a Tree before
        /// any window, so the display is opened here first, with a few tries.
        /// </summary>
        static Tree()
        {
            try
            {
                for (int i = 0; i < 20 && XOpenDisplay(IntPtr.Zero) == IntPtr.Zero; i++) Thread.Sleep(50);
            }
            catch (DllNotFoundException) { }
        }

        public Tree()
        {
            Root = Path.Combine(Path.GetTempPath(), "cleanc-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
            Environment.SetEnvironmentVariable("TEMP", Dir("UserTemp"));
            Environment.SetEnvironmentVariable("SystemRoot", Dir("Windows"));
            Environment.SetEnvironmentVariable("LOCALAPPDATA", Dir("Local"));
            Environment.SetEnvironmentVariable("ProgramData", Dir("ProgramData"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Dir("share"));
        }

        public string Dir(string relative)
        {
            string path = Path.Combine(Root, relative);
            Directory.CreateDirectory(path);
            return path;
        }

        public string File(string relative, int bytes)
        {
            string path = Path.Combine(Root, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            System.IO.File.WriteAllBytes(path, new byte[bytes]);
            return path;
        }

        public void Dispose()
        {
            try { Directory.Delete(Root, true); } catch { }
        }
    }

    static class Ui
    {
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        public static T Get<T>(object owner, string field)
        {
            return (T)owner.GetType().GetField(field, Any).GetValue(owner);
        }

        public static object Call(object owner, string method, params object[] args)
        {
            return owner.GetType().GetMethod(method, Any).Invoke(owner, args);
        }

        /// <summary>A mouse event as the control itself receives it, through its protected handler.</summary>
        public static void Mouse(Control control, string handler, int x, int y, int clicks = 1)
        {
            MethodInfo m = typeof(Control).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic);
            m.Invoke(control, new object[] { new MouseEventArgs(MouseButtons.Left, clicks, x, y, 0) });
        }

        /// <summary>OnShown has started the file listing and its completion has been posted back.</summary>
        public static bool Loaded(DetailForm detail)
        {
            return Get<CancellationTokenSource>(detail, "_cts") != null && !Get<bool>(detail, "_loading");
        }

        /// <summary>Runs the message loop, where the workers' posts land, until done or 20 s.</summary>
        public static void Pump(Func<bool> done)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (!done())
            {
                if (sw.Elapsed > TimeSpan.FromSeconds(20)) throw new TimeoutException();
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Runs act on the first open T from inside the modal loop that a click is about to
        /// enter; act returns true once it has closed the window.
        /// </summary>
        public static System.Windows.Forms.Timer WhenOpen<T>(Func<T, bool> act) where T : Form
        {
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 50;
            timer.Tick += delegate
            {
                foreach (Form f in Application.OpenForms)
                {
                    T form = f as T;
                    if (form != null && form.Visible && act(form)) { timer.Stop(); return; }
                }
            };
            timer.Start();
            return timer;
        }
    }
}
