/*
 * Runs the main cleaning window: it holds the catalog of clean targets, shows C: drive usage, and
 * manages one scan or clean at a time. Scanning measures every target on a background thread with
 * DiskScanner.Measure, while cleaning runs DiskCleaner.Clean on the checked, available targets
 * after a confirmation dialog. Both workers post per-target results and one final result through
 * the UI synchronization context. _busy blocks new actions while a run is active, and _generation
 * makes callbacks from an earlier run ignore themselves. Activating a row opens a DetailForm for
 * that target, and the elevate button restarts the program with the "runas" verb.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;

namespace CleanC
{
    /// <summary>主窗口：纯白 · 玻璃风格的 C 盘清理应用。</summary>
    internal sealed class MainForm : Form
    {
        readonly List<CleanTarget> _targets = Catalog.Create();
        readonly HeaderBar _header = new HeaderBar();
        readonly RowList _list = new RowList();
        readonly SlimProgress _progress = new SlimProgress();
        readonly Panel _footer = new Panel();
        readonly RoundButton _btnAll = new RoundButton();
        readonly RoundButton _btnScan = new RoundButton();
        readonly RoundButton _btnClean = new RoundButton();
        readonly RoundButton _btnElevate = new RoundButton();

        /// <summary>
        /// While true, scan, clean, select-all and the detail dialog are all refused; only SetBusy
        /// changes it.
        /// </summary>
        bool _busy;
        bool _hasResult;
        /// <summary>
        /// Bumped by each scan and clean; each worker's callbacks compare it with their captured
        /// copy and do nothing on a mismatch.
        /// </summary>
        int _generation;
        CancellationTokenSource _cts;
        /// <summary>
        /// Bytes freed by the last clean; SummaryText reports it only while _hasResult is true and
        /// it is above zero.
        /// </summary>
        long _freed;
        bool _elevated;
        string _status = "点击「开始扫描」分析 C 盘，点击任意项目可查看可清理文件列表";
        bool _statusWarn;

        protected override CreateParams CreateParams
        {
            get { CreateParams cp = base.CreateParams; cp.ClassStyle |= 0x00020000; return cp; } // 窗口投影
        }

        public MainForm()
        {
            Text = "C 盘清理";
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            BackColor = Theme.Bg;
            DoubleBuffered = true;
            KeyPreview = true;
            ClientSize = new Size(Theme.S(1020), Theme.S(700));
            MinimumSize = ClientSize;

            _elevated = IsElevated();

            _header.Dock = DockStyle.None;
            _header.CloseRequested += (a, b) => Close();
            _header.MinimizeRequested += (a, b) => WindowState = FormWindowState.Minimized;

            _list.SetItems(_targets);
            _list.SetElevated(_elevated);
            _list.Changed += (a, b) => UpdateFooter();
            _list.TargetActivated += (s, e) => ShowTargetDetail(e.Target);

            _footer.BackColor = Color.White;
            _footer.Paint += FooterPaint;
            _btnAll.Text = "全选"; _btnAll.Style = ButtonStyle.Ghost; _btnAll.Click += (a, b) => ToggleAll();
            _btnScan.Text = "开始扫描"; _btnScan.Style = ButtonStyle.Secondary; _btnScan.Click += (a, b) => StartScan();
            _btnClean.Text = "立即清理"; _btnClean.Style = ButtonStyle.Primary; _btnClean.Click += (a, b) => StartClean();
            _btnElevate.Text = "以管理员身份重启"; _btnElevate.Style = ButtonStyle.Ghost;
            _btnElevate.Font = Theme.F(8.5f, FontStyle.Bold);
            _btnElevate.Visible = !_elevated;
            _btnElevate.Click += (a, b) => Elevate();

            Controls.Add(_header);
            Controls.Add(_list);
            Controls.Add(_footer);
            // The 4-pixel progress strip overlaps the bottom of the footer, so it is brought in
            // front of it.
            Controls.Add(_progress); _progress.BringToFront();
            _footer.Controls.Add(_btnAll);
            _footer.Controls.Add(_btnScan);
            _footer.Controls.Add(_btnClean);
            _footer.Controls.Add(_btnElevate);

            UpdateDisk();
            LayoutChildren();
            UpdateFooter();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            using (GraphicsPath path = Theme.Round(new Rectangle(0, 0, Width, Height), Theme.S(14)))
                Region = new Region(path);
            LayoutChildren();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (_cts != null) { try { _cts.Cancel(); } catch { } }
            base.OnFormClosing(e);
        }

        /// <summary>
        /// Buttons are placed right to left from the right padding: clean, then scan, then
        /// select-all, with 10 units of gap between them.
        /// </summary>
        void LayoutChildren()
        {
            int w = ClientSize.Width, h = ClientSize.Height;
            int pad = Theme.S(28);
            int footerH = Theme.S(92);
            int headerH = Theme.S(112);
            _header.SetBounds(0, 0, w, headerH);
            _footer.SetBounds(0, h - footerH, w, footerH);
            _list.SetBounds(pad, headerH + Theme.S(20), w - pad * 2, h - headerH - Theme.S(20) - footerH);
            _progress.SetBounds(0, h - Theme.S(4), w, Theme.S(4));

            int bh = Theme.S(42);
            int by = (footerH - bh) / 2;
            int right = w - pad;
            int btnCleanW = Theme.S(126), btnScanW = Theme.S(112), btnAllW = Theme.S(76), gap = Theme.S(10);
            _btnClean.SetBounds(right - btnCleanW, by, btnCleanW, bh);
            _btnScan.SetBounds(_btnClean.Left - gap - btnScanW, by, btnScanW, bh);
            _btnAll.SetBounds(_btnScan.Left - gap - btnAllW, by, btnAllW, bh);
            // The elevate button is 30 tall against 42, and offsetting it by 6 centres it on the
            // other buttons: (42 − 30) / 2 = 6.
            _btnElevate.SetBounds(_btnAll.Left - gap - Theme.S(146), by + Theme.S(6), Theme.S(146), Theme.S(30));
        }

        void FooterPaint(object sender, PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            using (SolidBrush b = new SolidBrush(Color.White)) g.FillRectangle(b, _footer.ClientRectangle);
            using (Pen p = new Pen(Theme.Border, 1f)) g.DrawLine(p, 0, 0, _footer.Width, 0);

            int l = Theme.S(28);
            Theme.TextLeft(g, SummaryText(), Theme.F(11f, FontStyle.Bold), Theme.Text,
                new Rectangle(l, Theme.S(20), Theme.S(420), Theme.S(26)));
            Rectangle statusR = new Rectangle(l, Theme.S(48), Theme.S(430), Theme.S(22));
            // A warning takes precedence; otherwise the status uses the accent colour after a
            // completed run and the muted colour before one.
            Color c = _statusWarn ? Theme.Warn : (_hasResult ? Theme.Accent : Theme.SubText);
            Theme.TextLeft(g, _status, Theme.F(8.5f), c, statusR);
        }

        /// <summary>
        /// Counts and sizes only targets that are both checked and available. After a clean that
        /// freed nothing, the text falls through to the "scan complete" wording.
        /// </summary>
        string SummaryText()
        {
            if (_busy) return "正在处理…";
            if (_hasResult && _freed > 0) return "清理完成 · 释放 " + Theme.FormatSize(_freed);
            long total = 0; int n = 0;
            foreach (CleanTarget t in _targets)
            {
                if (t.Checked && t.Available) { n++; total += t.Size; }
            }
            if (_hasResult) return "扫描完成 · 已选 " + n + " 项 · 共 " + Theme.FormatSize(total);
            return "已选 " + n + " 项 · 预计可释放 " + Theme.FormatSize(total);
        }

        /// <summary>
        /// Skips posting once the form is closing or gone, and swallows a failing Post, so a worker
        /// that outlives the form never throws.
        /// </summary>
        void SafePost(SynchronizationContext ctx, SendOrPostCallback d)
        {
            if (IsDisposed || Disposing) return;
            try { ctx.Post(d, null); }
            catch { }
        }

        void UpdateFooter() { _footer.Invalidate(); _list.Invalidate(); }

        void UpdateDisk()
        {
            try
            {
                DriveInfo di = new DriveInfo("C");
                long free = di.AvailableFreeSpace;
                long total = di.TotalSize;
                _header.FreeText = "C: 可用 " + Theme.FormatSize(free);
                _header.TotalText = "总容量 " + Theme.FormatSize(total);
                // Stores the used share: 100 GB total with 25 GB free gives 0.75. A zero total
                // gives 0 instead of dividing by zero, and any failure leaves the header texts as
                // they were.
                _header.UsedRatio = total > 0 ? (float)((double)(total - free) / total) : 0f;
                _header.Invalidate();
            }
            catch { }
        }

        void ShowTargetDetail(CleanTarget target)
        {
            if (target == null || _busy) return;
            // The dialog is modal and disposed as soon as it closes.
            using (DetailForm form = new DetailForm(target)) form.ShowDialog(this);
        }

        void ToggleAll()
        {
            if (_busy) return;
            bool allSelected = true;
            // Unavailable targets are ignored both when testing and when setting. If every
            // available target is checked, all of them are unchecked; otherwise all of them are
            // checked.
            foreach (CleanTarget t in _targets) { if (t.Available && !t.Checked) { allSelected = false; break; } }
            foreach (CleanTarget t in _targets) if (t.Available) t.Checked = !allSelected;
            UpdateFooter();
        }

        void SetBusy(bool busy)
        {
            _busy = busy;
            _btnScan.Enabled = !busy; _btnClean.Enabled = !busy; _btnAll.Enabled = !busy;
            _list.SetBusy(busy);
            _progress.Busy = busy;
            _btnScan.Text = busy ? "处理中…" : "开始扫描";
            UpdateFooter();
        }

        void StartScan()
        {
            if (_busy) return;
            SetBusy(true);
            _hasResult = false;
            _freed = 0;
            _statusWarn = false;
            _generation++;
            int gen = _generation;
            _cts = new CancellationTokenSource();
            CancellationToken ct = _cts.Token;
            // The worker iterates this copy, and every target's figures are reset to unscanned and
            // available before the thread starts.
            List<CleanTarget> snapshot = new List<CleanTarget>(_targets);
            foreach (CleanTarget t in snapshot) { t.Scanned = false; t.Size = 0; t.Count = 0; t.Available = true; }
            _status = "正在扫描，请稍候…";
            _progress.Value = 0f;
            UpdateFooter();

            // Captured on the UI thread so the worker's posts run back on it; a new context is the
            // fallback.
            SynchronizationContext ctx = SynchronizationContext.Current;
            if (ctx == null) ctx = new WindowsFormsSynchronizationContext();

            Thread th = new Thread(() =>
            {
                for (int i = 0; i < snapshot.Count; i++)
                {
                    if (ct.IsCancellationRequested) break;
                    CleanTarget t = snapshot[i];
                    ScanResult r;
                    // A cancellation stops the loop. Any other failure marks just this target as
                    // unavailable and the scan moves on.
                    try { r = DiskScanner.Measure(t, ct); }
                    catch (OperationCanceledException) { break; }
                    catch { r = new ScanResult(); r.Available = false; }
                    int index = i;
                    SafePost(ctx, delegate(object _)
                    {
                        if (gen != _generation || IsDisposed) return;
                        t.Available = r.Available; t.Size = r.Size; t.Count = r.Count; t.Scanned = true;
                        // Progress is the share of targets done: after the second of three, index
                        // 1 gives 2/3.
                        _progress.Value = (float)(index + 1) / snapshot.Count;
                        UpdateFooter();
                    });
                }
                // Posted even after a cancel-driven break; if the form has closed, SafePost or the
                // IsDisposed check drops it.
                SafePost(ctx, delegate(object _)
                {
                    if (gen != _generation || IsDisposed) return;
                    SetBusy(false);
                    _hasResult = true;
                    _progress.Value = 0f;
                    _status = "扫描完成，点击项目可查看文件列表，勾选后立即清理";
                    UpdateFooter();
                });
            });
            th.IsBackground = true;
            th.Start();
        }

        void StartClean()
        {
            if (_busy) return;
            List<CleanTarget> selected = new List<CleanTarget>();
            long expected = 0;
            bool hasDangerous = false;
            foreach (CleanTarget t in _targets)
            {
                // The expected total is the sum of the sizes from the last scan, so a target
                // scanned as 0 bytes adds nothing.
                if (t.Checked && t.Available) { selected.Add(t); expected += t.Size; if (t.Danger) hasDangerous = true; }
            }
            if (selected.Count == 0) { _status = "请先勾选需要清理的项目"; _statusWarn = true; UpdateFooter(); return; }

            string msg = "将清理 " + selected.Count + " 个项目的文件，预计释放 " + Theme.FormatSize(expected) + "。\r\n" +
                         "正在被系统占用的文件会自动跳过，删除后无法恢复。";
            if (hasDangerous) msg += "\r\n\r\n注意：你勾选了带有「谨慎」标记的项目，可能会影响部分应用的状态。";
            // Nothing changes and no thread starts unless the dialog returns true.
            if (!ConfirmDialog.Show(this, "确认开始清理", msg, "开始清理", "取消", hasDangerous)) return;

            SetBusy(true);
            _hasResult = false;
            _freed = 0;
            _statusWarn = false;
            _generation++;
            int gen = _generation;
            _cts = new CancellationTokenSource();
            CancellationToken ct = _cts.Token;
            _status = "正在清理…";
            _progress.Value = 0f;
            UpdateFooter();

            SynchronizationContext ctx = SynchronizationContext.Current;
            if (ctx == null) ctx = new WindowsFormsSynchronizationContext();

            Thread th = new Thread(() =>
            {
                // Summed only on the worker thread and handed to _freed in the final callback.
                long totalFreed = 0;
                for (int i = 0; i < selected.Count; i++)
                {
                    if (ct.IsCancellationRequested) break;
                    CleanTarget t = selected[i];
                    string title = t.Title;
                    long freed = 0; int failed = 0; bool error = false;
                    // failed is the count reported by DiskCleaner.Clean through its out parameter;
                    // it is non-zero only if Clean returns normally.
                    try { freed = DiskCleaner.Clean(t, ct, out failed); }
                    catch (OperationCanceledException) { break; }
                    catch { error = true; }
                    totalFreed += freed;
                    int index = i;
                    SafePost(ctx, delegate(object _)
                    {
                        if (gen != _generation || IsDisposed) return;
                        // A processed target is shown as emptied, with size and count set to zero,
                        // unless its clean failed; then its scanned figures stay.
                        if (!error) { t.Size = 0; t.Count = 0; t.Scanned = true; }
                        _progress.Value = (float)(index + 1) / selected.Count;
                        _status = "正在清理：" + title + (failed > 0 ? "（跳过 " + failed + " 个占用文件）" : "");
                        UpdateFooter();
                    });
                }
                SafePost(ctx, delegate(object _)
                {
                    if (gen != _generation || IsDisposed) return;
                    _freed = totalFreed;
                    _hasResult = true;
                    SetBusy(false);
                    _progress.Value = 0f;
                    _status = totalFreed > 0
                        ? "清理完成，已释放 " + Theme.FormatSize(totalFreed) + " 磁盘空间"
                        : "没有可清理的内容，或文件正被系统占用";
                    // A clean that freed nothing ends in warning colour, and the drive figures are
                    // re-read either way.
                    _statusWarn = totalFreed <= 0;
                    UpdateDisk();
                    UpdateFooter();
                });
            });
            th.IsBackground = true;
            th.Start();
        }

        void Elevate()
        {
            try
            {
                ProcessStartInfo psi = new ProcessStartInfo(Application.ExecutablePath);
                psi.UseShellExecute = true;
                // The "runas" verb asks Windows to start the program elevated. If that prompt is
                // declined, Process.Start throws and this instance keeps running; on success this
                // instance closes.
                psi.Verb = "runas";
                Process.Start(psi);
                Close();
            }
            catch
            {
                _status = "提权被取消，部分系统项目将无法清理";
                _statusWarn = true;
                UpdateFooter();
            }
        }

        /// <summary>
        /// Any failure to read the current identity is treated as not elevated.
        /// </summary>
        static bool IsElevated()
        {
            try
            {
                using (WindowsIdentity id = WindowsIdentity.GetCurrent())
                {
                    WindowsPrincipal p = new WindowsPrincipal(id);
                    return p.IsInRole(WindowsBuiltInRole.Administrator);
                }
            }
            catch { return false; }
        }
    }
}
