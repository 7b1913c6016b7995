/*
 * Sets the UI scale from the screen DPI, reduced so the 1020×700 base window can fit the primary
 * working area. It then routes unhandled exceptions to an error message box and runs the main
 * window.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CleanC
{
    internal static class Program
    {
        [STAThread]
        static void Main()
        {
            try
            {
                // 96 DPI gives a scale of 1, and 144 DPI gives 1.5.
                using (Graphics g = Graphics.FromHwnd(IntPtr.Zero)) Theme.Scale = g.DpiX / 96f;
            }
            catch { }
            // The DPI-based scale is never below 1, but the fit check below may still lower it, to
            // no less than 0.85.
            if (Theme.Scale < 1f) Theme.Scale = 1f;
            try
            {
                Rectangle wa = Screen.PrimaryScreen.WorkingArea;
                float fitH = (wa.Height - Theme.S(40)) / 700f;
                float fitW = (wa.Width - Theme.S(40)) / 1020f;
                float fit = Math.Min(fitH, fitW);
                if (fit < 0.85f) fit = 0.85f;
                // The fit only ever lowers the scale, and its 0.85 floor applies even if the
                // window then overflows the screen.
                if (Theme.Scale > fit) Theme.Scale = fit;
            }
            catch { }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // CatchException sends UI-thread exceptions to ThreadException instead of ending the
            // program.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            Application.ThreadException += (s, e) => ShowError(e.Exception);
            AppDomain.CurrentDomain.UnhandledException += (s, e) => ShowError(e.ExceptionObject as Exception);
            Application.Run(new MainForm());
        }

        static void ShowError(Exception ex)
        {
            // The AppDomain handler may pass a non-Exception object, which becomes null here and
            // gets the generic text.
            string message = ex == null ? "发生未知错误。" : ex.Message;
            MessageBox.Show(message, "C 盘清理", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
