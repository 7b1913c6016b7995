/*
 * Shows a modal, borderless confirmation box and reports whether the user pressed the confirm
 * button. The static Show method builds a new dialog with a heading, a message and two
 * RoundButtons, sets them as the accept and cancel buttons, then blocks in ShowDialog. The form
 * clips itself to a rounded shape on every resize and draws a one-pixel border when it paints.
 * Because it has no title bar, a left press anywhere on its surface is passed to
 * Native.DragWindow.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace CleanC
{
    /// <summary>Rounded confirmation dialog matching the application theme.</summary>
    internal sealed class ConfirmDialog : Form
    {
        /// <summary>
        /// The constructor is private, so a dialog can only be opened through Show, which adds all
        /// the controls.
        /// </summary>
        private ConfirmDialog()
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            BackColor = Color.White;
            DoubleBuffered = true;
            ClientSize = new Size(Theme.S(430), Theme.S(236));
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
                Native.DragWindow(this);
            base.OnMouseDown(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            using (var border = new Pen(Theme.Border, 1f))
                e.Graphics.DrawRectangle(border, 0, 0, Width - 1, Height - 1);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // Region clips the window to the rounded path. It is rebuilt from the current Width
            // and Height, so a size change does not keep the old shape.
            using (GraphicsPath round = Theme.Round(new Rectangle(0, 0, Width, Height), Theme.S(14)))
                Region = new Region(round);
        }

        public static bool Show(IWin32Window owner, string title, string message, string okText, string cancelText, bool danger)
        {
            using (var dlg = new ConfirmDialog())
            {
                dlg.Text = title;

                var heading = new Label();
                heading.Text = title;
                heading.Font = Theme.F(12f, FontStyle.Bold);
                heading.ForeColor = Theme.Text;
                heading.BackColor = Color.White;
                heading.AutoSize = false;
                heading.SetBounds(Theme.S(28), Theme.S(26), Theme.S(374), Theme.S(26));
                dlg.Controls.Add(heading);

                var body = new Label();
                body.Text = message;
                body.Font = Theme.F(9f);
                body.ForeColor = Theme.SubText;
                body.BackColor = Color.White;
                body.AutoSize = false;
                body.SetBounds(Theme.S(28), Theme.S(60), Theme.S(374), Theme.S(94));
                dlg.Controls.Add(body);

                var cancel = new RoundButton();
                cancel.Text = cancelText;
                cancel.Style = ButtonStyle.Secondary;
                // The buttons are placed right to left from the same 430 width as ClientSize: a 28
                // margin, the 112-wide confirm button, a 10 gap, then this 112-wide button.
                cancel.SetBounds(Theme.S(430) - Theme.S(28) - Theme.S(112) - Theme.S(10) - Theme.S(112), Theme.S(166), Theme.S(112), Theme.S(42));
                cancel.Click += delegate { dlg.DialogResult = DialogResult.Cancel; dlg.Close(); };
                dlg.Controls.Add(cancel);

                var ok = new RoundButton();
                ok.Text = okText;
                ok.Style = danger ? ButtonStyle.Danger : ButtonStyle.Primary;
                ok.SetBounds(Theme.S(430) - Theme.S(28) - Theme.S(112), Theme.S(166), Theme.S(112), Theme.S(42));
                ok.Click += delegate { dlg.DialogResult = DialogResult.OK; dlg.Close(); };
                dlg.Controls.Add(ok);

                dlg.AcceptButton = ok;
                dlg.CancelButton = cancel;
                // Closing the dialog any other way, including Escape through CancelButton, leaves
                // a result other than OK, so only the confirm button returns true. The using block
                // disposes the dialog afterwards.
                return dlg.ShowDialog(owner) == DialogResult.OK;
            }
        }
    }
}
