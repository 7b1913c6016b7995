using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace CleanC
{
    /// <summary>
    /// Borderless windows have no caption, so chrome built from a
    /// panel is dragged through the native title-bar drag path instead.
    /// </summary>
    static class Native
    {
        public const int WM_NCLBUTTONDOWN = 0x00A1;
        public const int HTCAPTION = 2;

        [DllImport("user32.dll")]
        public static extern bool ReleaseCapture();

        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, int lParam);

        /// <summary>Hand a mouse-down on chrome to Windows as a caption drag.</summary>
        public static void DragWindow(Form form)
        {
            if (form == null) return;
            // The control's mouse capture is released first so Windows can take over. The caption
            // hit code then starts a normal title-bar move.
            ReleaseCapture();
            SendMessage(form.Handle, WM_NCLBUTTONDOWN, HTCAPTION, 0);
        }
    }
}
