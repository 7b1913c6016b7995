/*
 * Shows the files or folders that one clean target would remove, in a borderless white dialog.
 * When the dialog is first shown, a background thread asks TargetLister for the target's entries.
 * It posts them to the UI thread in batches, which the EntryList appends, and finishes with one
 * completion post that sorts the list and ends the loading state. The recycle bin is never
 * enumerated; the dialog only shows fixed text and the target's scanned totals for it. The header,
 * close glyph and footer texts are painted by the form itself, and the chosen wording depends on
 * the target kind and on _loading and _truncated.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Threading;
using System.Windows.Forms;

namespace CleanC
{
    /// <summary>一面纯白的应用窗口：展示某个项目的实际文件列表。</summary>
    internal sealed class DetailForm : Form
    {
        readonly CleanTarget _target;
        readonly EntryList _list = new EntryList();
        readonly RoundButton _close = new RoundButton();

        /// <summary>
        /// Created in OnShown and cancelled when the form closes; it stays null for the recycle
        /// bin, which is why closing checks it.
        /// </summary>
        CancellationTokenSource _cts;
        /// <summary>
        /// UI-thread context captured in OnShown; the worker thread routes every update through it.
        /// </summary>
        SynchronizationContext _ctx;
        /// <summary>
        /// True from the start of enumeration until the completion callback runs; the header
        /// summary and hint read it.
        /// </summary>
        bool _loading;
        /// <summary>
        /// Set by the worker just before the completion post, so the paint that follows that post
        /// sees the final value.
        /// </summary>
        bool _truncated;
        /// <summary>
        /// Is 0 while the pointer is over the painted close glyph and -1 otherwise, so a repaint
        /// happens only when this changes.
        /// </summary>
        int _hoverClose = -1;

        public DetailForm(CleanTarget target)
        {
            _target = target;
            Text = target.Title + " · 文件列表";
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            BackColor = Color.White;
            DoubleBuffered = true;
            KeyPreview = true;
            ClientSize = new Size(Theme.S(780), Theme.S(620));

            _list.SetAccent(target.Accent);
            _list.EntryActivated += (s, e) => OpenEntry(e.Path, e.IsDirectory);

            // The recycle-bin text is final because OnShown never lists it; the other two are
            // placeholders that the completion callback replaces when nothing is found.
            if (target.Kind == TargetKind.RecycleBin) _list.SetEmptyText("回收站中的项目由系统统一管理，\n清理时会整体清空，无法单独列出。");
            else if (target.Kind == TargetKind.EmptyFolders) _list.SetEmptyText("正在查找空文件夹…");
            else _list.SetEmptyText("正在读取文件列表…");

            _close.Text = "关闭";
            _close.Style = ButtonStyle.Secondary;
            _close.Click += (a, b) => Close();

            Controls.Add(_list);
            Controls.Add(_close);
            LayoutChildren();
        }

        protected override CreateParams CreateParams
        {
            // Adds the same drop-shadow class style that the main window uses.
            get { CreateParams cp = base.CreateParams; cp.ClassStyle |= 0x00020000; return cp; }
        }

        int HeaderH { get { return Theme.S(96); } }
        int FooterH { get { return Theme.S(84); } }

        Rectangle CloseButtonRect
        {
            // The close glyph is not a control: this 38×28 box, 16 from the right edge and 12 from
            // the top, is both painted and hit-tested by the form.
            get { return new Rectangle(Width - Theme.S(16) - Theme.S(38), Theme.S(12), Theme.S(38), Theme.S(28)); }
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // The rounded clip depends on the current size, so it is rebuilt on every resize.
            using (GraphicsPath path = Theme.Round(new Rectangle(0, 0, Width, Height), Theme.S(16)))
                Region = new Region(path);
            LayoutChildren();
        }

        /// <summary>
        /// In unscaled units, on the 780×620 client area the list sits at y 110 and is 732 wide and
        /// 620−96−14−84−14 = 412 tall.
        /// </summary>
        void LayoutChildren()
        {
            int w = ClientSize.Width, h = ClientSize.Height;
            int pad = Theme.S(24);
            int listTop = HeaderH + Theme.S(14);
            // Math.Max(1, …) keeps the width and height positive if the window gets very small.
            _list.SetBounds(pad, listTop, Math.Max(1, w - pad * 2),
                            Math.Max(1, h - HeaderH - Theme.S(14) - FooterH - Theme.S(14)));
            int bw = Theme.S(112), bh = Theme.S(42);
            // Right-aligned to the padding and centred in the footer: (84 − 42) / 2 = 21 below the
            // footer line.
            _close.SetBounds(w - pad - bw, h - FooterH + (FooterH - bh) / 2, bw, bh);
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // For the recycle bin, _loading stays false and no thread or token is created.
            if (_target.Kind == TargetKind.RecycleBin) return;
            _loading = true;
            // This runs on the UI thread, so the captured context posts back to it; the new
            // WindowsFormsSynchronizationContext is a fallback for when none is installed.
            _ctx = SynchronizationContext.Current;
            if (_ctx == null) _ctx = new WindowsFormsSynchronizationContext();
            _cts = new CancellationTokenSource();
            CancellationToken ct = _cts.Token;
            // A background thread does not keep the process alive if the dialog and application
            // exit mid-listing.
            Thread th = new Thread(() => Enumerate(ct));
            th.IsBackground = true;
            th.Start();
            _list.Focus();
            Invalidate();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Stops the worker from posting further batches; Post and the queued callbacks also
            // check for disposal.
            if (_cts != null) { try { _cts.Cancel(); } catch { } }
            base.OnFormClosing(e);
        }

        void Enumerate(CancellationToken ct)
        {
            bool truncated = false;
            try
            {
                List<CleanEntry> batch = new List<CleanEntry>(256);
                // TargetLister.List calls back once per entry and returns whether the listing was
                // cut short. Entries are grouped into posts of 256, so 600 entries become two
                // posts of 256 followed by a final post of 88.
                truncated = TargetLister.List(_target, ct, entry =>
                {
                    batch.Add(entry);
                    if (batch.Count >= 256)
                    {
                        // The full list is handed off and a fresh one is started, so the worker
                        // never touches a list the UI thread is appending.
                        List<CleanEntry> send = batch;
                        batch = new List<CleanEntry>(256);
                        PostAppend(send);
                    }
                });
                // On cancellation the partial batch and the completion post are both dropped.
                if (ct.IsCancellationRequested) return;
                if (batch.Count > 0) PostAppend(batch);
            }
            catch (OperationCanceledException) { return; }
            catch { }
            if (ct.IsCancellationRequested) return;

            _truncated = truncated;
            Post(_ =>
            {
                // The form may have closed after this callback was queued.
                if (IsDisposed || Disposing) return;
                _loading = false;
                // Sorting happens once here, after all batches, rather than on each append.
                _list.SortEntries();
                if (_list.Count == 0)
                    _list.SetEmptyText(_target.Kind == TargetKind.EmptyFolders ? "没有找到空文件夹" : "没有找到可清理的内容");
                _list.Invalidate();
                Invalidate();
            });
        }

        void PostAppend(List<CleanEntry> items)
        {
            Post(_ =>
            {
                if (IsDisposed || Disposing) return;
                _list.Append(items);
                Invalidate();
            });
        }

        /// <summary>
        /// The disposal check avoids posting work for a form that is already gone; a failing Post
        /// is swallowed.
        /// </summary>
        void Post(SendOrPostCallback d)
        {
            if (IsDisposed || Disposing) return;
            try { _ctx.Post(d, null); }
            catch { }
        }

        void OpenEntry(string path, bool isDirectory)
        {
            try
            {
                // Folders open directly in Explorer, while for files Explorer's /select switch
                // opens the parent folder with the file highlighted.
                if (isDirectory) System.Diagnostics.Process.Start("explorer.exe", "\"" + path + "\"");
                else System.Diagnostics.Process.Start("explorer.exe", "/select,\"" + path + "\"");
            }
            catch { }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            int hover = CloseButtonRect.Contains(e.Location) ? 0 : -1;
            if (hover != _hoverClose)
            {
                _hoverClose = hover;
                Cursor = hover >= 0 ? Cursors.Hand : Cursors.Default;
                Invalidate();
            }
            base.OnMouseMove(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            if (_hoverClose != -1) { _hoverClose = -1; Cursor = Cursors.Default; Invalidate(); }
            base.OnMouseLeave(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // A left press on the close glyph closes the form, and any other left press is
                // passed to Native.DragWindow.
                if (CloseButtonRect.Contains(e.Location)) { Close(); return; }
                Native.DragWindow(this);
            }
            base.OnMouseDown(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // KeyPreview lets Escape reach the form even while the list has focus.
            if (e.KeyCode == Keys.Escape) Close();
            else base.OnKeyDown(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            Rectangle r = ClientRectangle;
            using (SolidBrush b = new SolidBrush(Color.White)) g.FillRectangle(b, r);

            Rectangle header = new Rectangle(0, 0, Width, HeaderH);
            using (LinearGradientBrush lg = new LinearGradientBrush(header, Theme.HeaderFrom, Theme.HeaderTo, 12f))
                g.FillRectangle(lg, header);

            // The ellipse extends above the top edge, so only its lower part shows as a glow that
            // fades from alpha 40 at the centre to 0.
            Rectangle glowR = new Rectangle(Width - Theme.S(260), -Theme.S(80), Theme.S(300), Theme.S(240));
            using (GraphicsPath gp = new GraphicsPath())
            {
                gp.AddEllipse(glowR);
                using (PathGradientBrush pg = new PathGradientBrush(gp))
                {
                    pg.CenterColor = Color.FromArgb(40, _target.Accent);
                    pg.SurroundColors = new[] { Color.FromArgb(0, _target.Accent) };
                    g.FillPath(pg, gp);
                }
            }

            Rectangle iconR = new Rectangle(Theme.S(24), Theme.S(26), Theme.S(44), Theme.S(44));
            // The gradient rectangle is twice the icon's height, so the icon shows only the upper
            // half of the blend from the lightened accent toward the darkened one.
            using (GraphicsPath path = Theme.Round(iconR, Theme.S(12)))
            using (LinearGradientBrush lg = new LinearGradientBrush(
                new Rectangle(iconR.X, iconR.Y, iconR.Width, iconR.Height * 2),
                Theme.Lighten(_target.Accent, 0.16f), Theme.Blend(_target.Accent, Color.Black, 0.18f), 90f))
                g.FillPath(lg, path);
            Theme.TextCenter(g, _target.Glyph, Theme.F(12f, FontStyle.Bold), Color.White, iconR);

            int tx = iconR.Right + Theme.S(14);
            Theme.TextLeft(g, _target.Title, Theme.F(14f, FontStyle.Bold), Theme.HeaderText,
                new Rectangle(tx, Theme.S(21), Width - tx - Theme.S(72), Theme.S(30)));
            Theme.TextLeft(g, SubtitleText(), Theme.F(8.5f), Theme.HeaderSub,
                new Rectangle(tx, Theme.S(52), Width - tx - Theme.S(72), Theme.S(20)));

            int sw = Theme.S(330);
            int sx = Width - Theme.S(72) - sw;
            Theme.TextRight(g, SummaryText(), Theme.F(10.5f, FontStyle.Bold), Theme.HeaderText,
                new Rectangle(sx, Theme.S(23), sw, Theme.S(24)));
            Theme.TextRight(g, SummaryHint(), Theme.F(8f), Theme.HeaderSub,
                new Rectangle(sx, Theme.S(50), sw, Theme.S(20)));

            Rectangle cb = CloseButtonRect;
            // The red fill appears only on hover; otherwise only the cross is drawn.
            if (_hoverClose == 0) Theme.FillRound(g, cb, Theme.S(7), Color.FromArgb(220, 68, 68));
            using (Pen p = new Pen(_hoverClose == 0 ? Color.White : Color.FromArgb(190, 241, 245, 249), Math.Max(1.4f, Theme.S(1) + 0.6f)))
            {
                p.StartCap = LineCap.Round; p.EndCap = LineCap.Round;
                // The cross is two diagonals of half-length h drawn through the box's centre.
                int cx = cb.X + cb.Width / 2, cy = cb.Y + cb.Height / 2, h = Theme.S(5);
                g.DrawLine(p, cx - h, cy - h, cx + h, cy + h);
                g.DrawLine(p, cx - h, cy + h, cx + h, cy - h);
            }

            int footerTop = Height - FooterH;
            using (Pen p = new Pen(Theme.Border, 1f)) g.DrawLine(p, 0, footerTop, Width, footerTop);
            int fx = Theme.S(24);
            Theme.TextLeft(g, FooterHint(), Theme.F(8.5f), Theme.SubText,
                new Rectangle(fx, footerTop + Theme.S(22), Width - Theme.S(180), Theme.S(20)));
            // The second footer line switches to the warning colour when the listing was
            // truncated.
            Theme.TextLeft(g, FooterHint2(), Theme.F(8f), _truncated ? Theme.Warn : Theme.Faint,
                new Rectangle(fx, footerTop + Theme.S(44), Width - Theme.S(180), Theme.S(18)));

            // Drawn at Width − 1 and Height − 1 so the 1-pixel border stays inside the client
            // area.
            using (Pen p = new Pen(Theme.Border, 1f)) g.DrawRectangle(p, 0, 0, Width - 1, Height - 1);
        }

        string SubtitleText()
        {
            if (_target.Kind == TargetKind.EmptyFolders) return "可清理的空文件夹";
            if (_target.Kind == TargetKind.RecycleBin) return "回收站内容";
            return "可清理文件列表";
        }

        string SummaryText()
        {
            if (_target.Kind == TargetKind.RecycleBin)
            {
                // The recycle bin has no list, so its summary uses the totals stored on the target
                // by the main window's scan.
                if (_target.Scanned && _target.Count > 0) return "共 " + Theme.FormatCount(_target.Count) + " 项 · " + Theme.FormatSize(_target.Size);
                return "回收站";
            }
            string suffix = _target.Kind == TargetKind.EmptyFolders ? " 个空文件夹" : " 个文件";
            // While loading with nothing received yet, no count is shown; once entries arrive,
            // "已读取" switches to "共" when loading ends.
            if (_loading && _list.Count == 0) return "正在读取…";
            string prefix = _loading ? "已读取 " : "共 ";
            string s = prefix + Theme.FormatCount(_list.Count) + suffix;
            // The size is appended only when the listed entries total more than zero bytes.
            if (_list.TotalSize > 0) s += " · " + Theme.FormatSize(_list.TotalSize);
            return s;
        }

        string SummaryHint()
        {
            if (_target.Kind == TargetKind.RecycleBin) return "由系统统一管理";
            if (_loading) return "正在读取文件列表…";
            if (_truncated) return "列表已截断";
            if (_target.Kind == TargetKind.EmptyFolders) return "删除后不会影响其他文件";
            return "按大小从大到小排序";
        }

        string FooterHint()
        {
            if (_target.Kind == TargetKind.RecycleBin) return "清理时会整体清空 C 盘回收站";
            return _target.Kind == TargetKind.EmptyFolders ? "双击可在资源管理器中打开文件夹" : "双击可在资源管理器中定位文件";
        }

        string FooterHint2()
        {
            // A truncation message takes precedence over the kind-specific text and quotes
            // TargetLister.MaxEntries.
            if (_truncated) return "文件过多，列表仅显示前 " + Theme.FormatCount(TargetLister.MaxEntries) + " 项";
            if (_target.Kind == TargetKind.RecycleBin) return "无法单独恢复或删除其中的项目";
            return "清理时会自动跳过正在被系统占用的文件";
        }
    }
}
