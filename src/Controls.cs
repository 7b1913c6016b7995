/*
 * Custom-painted WinForms controls for a disk cleanup window: a rounded button with four colour
 * styles, a title bar that drags the window and shows a disk usage ring, a thin progress strip
 * that either fills or runs a moving band, and a scrollable list of cleanup targets with
 * checkboxes. Each control sets UserPaint with double buffering and repaints by calling Invalidate
 * when mouse or state changes, drawing through Theme helpers for colours, rounded shapes and text.
 * Callers push state in through properties, fields and setters and get user actions back through
 * events. HeaderBar's public fields do not repaint on their own, so a caller must invalidate after
 * setting them.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Collections.Generic;
using System.Windows.Forms;

namespace CleanC {

    /// <summary>
    /// Chooses the colour branch in RoundButton.OnPaint; Ghost is the final else there, so any
    /// value not matched by the earlier branches paints as Ghost.
    /// </summary>
    internal enum ButtonStyle { Primary, Secondary, Ghost, Danger }

    // ---- rounded button ----
    internal sealed class RoundButton : Control, IButtonControl
    {
        public ButtonStyle Style { get; set; }
        public int Radius { get; set; }

        /// <summary>
        /// Hover and press flags set by the mouse overrides and read only by OnPaint to pick
        /// lighter or darker fills.
        /// </summary>
        private bool _hover, _press;
        private DialogResult _dialogResult = DialogResult.None;
        public DialogResult DialogResult
        {
            get { return _dialogResult; }
            set { _dialogResult = value; }
        }

        /// <summary>
        /// Part of IButtonControl; being or not being the form's default button changes nothing in
        /// how this button paints.
        /// </summary>
        public void NotifyDefault(bool value) { }
        /// <summary>
        /// A disabled button ignores programmatic clicks, matching how mouse clicks behave.
        /// </summary>
        public void PerformClick() { if (Enabled) OnClick(EventArgs.Empty); }

        public RoundButton()
        {
            // SupportsTransparentBackColor lets BackColor be Transparent, so the parent shows
            // through the rounded corners and the Ghost fill.
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw |
                     ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint |
                     ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = Color.Transparent;
            Cursor = Cursors.Hand;
            // Radius is a base value; OnPaint passes it through Theme.S before drawing.
            Radius = 9;
            Height = 40;
            Font = Theme.F(9.5f, FontStyle.Bold);
        }

        protected override void OnMouseEnter(EventArgs e) { _hover = true; Invalidate(); base.OnMouseEnter(e); }
        /// <summary>
        /// Leaving also clears the press flag, so dragging off while holding the button does not
        /// leave it drawn pressed.
        /// </summary>
        protected override void OnMouseLeave(EventArgs e) { _hover = false; _press = false; Invalidate(); base.OnMouseLeave(e); }
        /// <summary>
        /// Only the left button shows the pressed look; other buttons still reach the base handler.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e) { if (e.Button == MouseButtons.Left) { _press = true; Invalidate(); } base.OnMouseDown(e); }
        protected override void OnMouseUp(MouseEventArgs e) { _press = false; Invalidate(); base.OnMouseUp(e); }
        protected override void OnEnabledChanged(EventArgs e) { Invalidate(); base.OnEnabledChanged(e); }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            // One pixel is taken off the width and height so the one-pixel border stroke on the
            // right and bottom edges stays inside the client area.
            Rectangle r = new Rectangle(0, 0, Width - 1, Height - 1);
            int radius = Theme.S(Radius);

            Color fill, text;
            Color border = Color.Empty;

            // The disabled check comes first, so a disabled button ignores the hover and press
            // flags whatever its Style.
            if (!Enabled)
            {
                fill = (Style == ButtonStyle.Ghost) ? Color.Transparent : Color.FromArgb(241, 244, 248);
                text = Theme.Faint;
            }
            else if (Style == ButtonStyle.Primary)
            {
                fill = _press ? Theme.AccentDark : (_hover ? Theme.Lighten(Theme.Accent, 0.10f) : Theme.Accent);
                text = Color.White;
            }
            else if (Style == ButtonStyle.Danger)
            {
                fill = _press ? Color.FromArgb(185, 40, 40) : (_hover ? Theme.Lighten(Theme.Danger, 0.08f) : Theme.Danger);
                text = Color.White;
            }
            else if (Style == ButtonStyle.Secondary)
            {
                fill = _press ? Color.FromArgb(238, 242, 247) : (_hover ? Color.FromArgb(248, 250, 253) : Color.White);
                text = Theme.Text;
                border = _hover ? Theme.BorderHover : Theme.Border;
            }
            else
            {
                fill = _press ? Color.FromArgb(226, 232, 240) : (_hover ? Color.FromArgb(238, 242, 247) : Color.Transparent);
                text = _hover ? Theme.Text : Theme.SubText;
            }

            // Fully transparent fills, such as a resting Ghost button, skip the fill call and
            // leave the background as it is.
            if (fill.A > 0) Theme.FillRound(g, r, radius, fill);

            // soft highlight on solid buttons
            if (Style == ButtonStyle.Primary || Style == ButtonStyle.Danger)
            {
                // The highlight covers the top half inset by one pixel; with Height 40, r.Height
                // is 39 and hi is 18 pixels tall, and Math.Max keeps at least 2 for very short
                // buttons.
                Rectangle hi = new Rectangle(r.X + 1, r.Y + 1, r.Width - 2, Math.Max(2, r.Height / 2 - 1));
                // The brush spans twice the highlight height at 90 degrees (top to bottom), so the
                // white fades from alpha 46 at the top to about 23 at the highlight's lower edge
                // instead of reaching zero.
                using (GraphicsPath gp = Theme.Round(hi, radius - 1))
                using (LinearGradientBrush lb = new LinearGradientBrush(
                    new Rectangle(hi.X, hi.Y, hi.Width, hi.Height * 2),
                    Color.FromArgb(46, 255, 255, 255), Color.FromArgb(0, 255, 255, 255), 90f))
                {
                    g.FillPath(lb, gp);
                }
            }

            // Color.Empty marks no border; only the Secondary branch sets one.
            if (border != Color.Empty) Theme.StrokeRound(g, r, radius, border, 1f);

            Theme.TextCenter(g, Text, Font, text, r);
        }
    }

    // ---- window title bar with custom close button & drag ----
    internal sealed class HeaderBar : Control
    {
        /// <summary>
        /// Raised from OnMouseDown when the left button is pressed inside CloseRect; the control
        /// itself closes nothing.
        /// </summary>
        public event EventHandler CloseRequested;
        public event EventHandler MinimizeRequested;

        /// <summary>驱动环形图的磁盘已用比例 0~1。</summary>
        public float UsedRatio;

        /// <summary>
        /// Index of the hovered window button, or -1 for none; OnMouseMove and OnMouseLeave change
        /// it and redraw only when it changes.
        /// </summary>
        private int _hoverButton = -1;   // 0 = 最小化, 1 = 关闭

        /// <summary>
        /// Shown right-aligned to the left of the ring; the control only draws these strings and
        /// never formats them.
        /// </summary>
        public string FreeText = "";
        public string TotalText = "";

        public HeaderBar()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw |
                     ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            // The height is fixed here, and the layout rectangles below use absolute offsets that
            // assume this height.
            Height = Theme.S(112);
        }

        private Rectangle MinRect
        {
            // Sits one button width plus Theme.S(46) left of the close button's left edge's
            // anchor, so the two buttons are Theme.S(38) wide with a Theme.S(8) gap between them,
            // both Theme.S(16) in from the right edge.
            get { return new Rectangle(Width - Theme.S(16) - Theme.S(38) - Theme.S(46), Theme.S(12), Theme.S(38), Theme.S(28)); }
        }
        private Rectangle CloseRect
        {
            get { return new Rectangle(Width - Theme.S(16) - Theme.S(38), Theme.S(12), Theme.S(38), Theme.S(28)); }
        }
        private Rectangle RingRect
        {
            get
            {
                // The gauge box is square and anchored to the right edge, so it moves when the
                // header is resized.
                return new Rectangle(Width - Theme.S(28) - Theme.S(56), Theme.S(34), Theme.S(56), Theme.S(56));
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            int hit = -1;
            if (MinRect.Contains(e.Location)) hit = 0;
            else if (CloseRect.Contains(e.Location)) hit = 1;
            // Cursor and repaint change only when the hovered button changes, not on every mouse
            // move.
            if (hit != _hoverButton)
            {
                _hoverButton = hit;
                Cursor = hit >= 0 ? Cursors.Hand : Cursors.Default;
                Invalidate();
            }
            base.OnMouseMove(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            if (_hoverButton != -1) { _hoverButton = -1; Cursor = Cursors.Default; Invalidate(); }
            base.OnMouseLeave(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // Close and minimize return before base.OnMouseDown, so a press on those buttons
                // neither starts a drag nor raises the MouseDown event.
                if (CloseRect.Contains(e.Location))
                {
                    if (CloseRequested != null) CloseRequested(this, EventArgs.Empty);
                    return;
                }
                if (MinRect.Contains(e.Location))
                {
                    if (MinimizeRequested != null) MinimizeRequested(this, EventArgs.Empty);
                    return;
                }
                // A left press anywhere else on the header goes to Native.DragWindow with the
                // owning form, and the base handler runs after it.
                Native.DragWindow(FindForm());
            }
            base.OnMouseDown(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            Rectangle r = ClientRectangle;

            // gradient background
            using (LinearGradientBrush bg = new LinearGradientBrush(r, Theme.HeaderFrom, Theme.HeaderTo, 12f))
                g.FillRectangle(bg, r);

            // soft glow behind right side
            Rectangle glow = new Rectangle(RingRect.X - Theme.S(110), RingRect.Y - Theme.S(80), Theme.S(260), Theme.S(220));
            // The radial brush goes from alpha 46 accent at the ellipse centre to fully
            // transparent at its rim, giving a soft glow placed relative to the ring.
            using (GraphicsPath gp = new GraphicsPath())
            {
                gp.AddEllipse(glow);
                using (PathGradientBrush pb = new PathGradientBrush(gp))
                {
                    pb.CenterColor = Color.FromArgb(46, Theme.Accent);
                    pb.SurroundColors = new Color[] { Color.FromArgb(0, Theme.Accent) };
                    g.FillPath(pb, gp);
                }
            }

            // gradient rounded logo
            Rectangle logoR = new Rectangle(Theme.S(28), Theme.S(34), Theme.S(46), Theme.S(46));
            using (GraphicsPath gp = Theme.Round(logoR, Theme.S(13)))
            using (LinearGradientBrush lb = new LinearGradientBrush(
                new Rectangle(logoR.X, logoR.Y, logoR.Width, logoR.Height * 2),
                Theme.Lighten(Theme.Accent, 0.18f), Theme.AccentDark, 90f))
            {
                g.FillPath(lb, gp);
            }
            Theme.DrawSparkle(g, new RectangleF(logoR.X + logoR.Width * 0.22f, logoR.Y + logoR.Height * 0.22f, logoR.Width * 0.56f, logoR.Height * 0.56f), Color.White);

            // title & subtitle
            Theme.TextLeft(g, "C 盘清理", Theme.F(16f, FontStyle.Bold), Theme.HeaderText,
                new Rectangle(logoR.Right + Theme.S(14), Theme.S(34), Theme.S(360), Theme.S(28)));
            Theme.TextLeft(g, "安全清理临时文件、缓存与残留目录", Theme.F(9f), Theme.HeaderSub,
                new Rectangle(logoR.Right + Theme.S(14), Theme.S(60), Theme.S(400), Theme.S(22)));

            // disk gauge ring
            Rectangle ring = RingRect;
            // The stroke is at least 3 pixels wide, and the arc rectangle is inset by half of it
            // on each side so the thick pen stays inside the ring box.
            int arcW = Math.Max(3, Theme.S(6));
            Rectangle arcR = new Rectangle(ring.X + arcW / 2, ring.Y + arcW / 2,
                                           ring.Width - arcW, ring.Height - arcW);
            // A faint full circle is drawn first as the track, and the accent arc is drawn over
            // it.
            using (Pen track = new Pen(Color.FromArgb(48, 255, 255, 255), arcW))
                g.DrawEllipse(track, arcR);
            // UsedRatio is clamped to 0..1 only for drawing; the field itself keeps whatever value
            // was set.
            float ratio = UsedRatio;
            if (ratio < 0f) ratio = 0f;
            if (ratio > 1f) ratio = 1f;
            using (Pen fill = new Pen(Theme.Accent, arcW))
            {
                fill.StartCap = LineCap.Round;
                fill.EndCap = LineCap.Round;
                // The sweep starts at -90 degrees (twelve o'clock) and runs clockwise; a ratio of
                // 0.42 gives 151.2 degrees, and the 1 degree floor leaves a visible dot at 0.
                g.DrawArc(fill, arcR, -90f, Math.Max(1f, ratio * 360f));
            }
            // The centre label uses the clamped ratio, so 0.42 prints "42%" and anything above 1
            // prints "100%".
            Theme.TextCenter(g, ((int)Math.Round(ratio * 100)) + "%", Theme.F(8.5f, FontStyle.Bold),
                             Theme.HeaderText, ring);

            // free / total text, right-aligned before the ring
            int textW = Theme.S(190);
            // The text column ends Theme.S(14) before the ring, so the free and total lines move
            // along with the ring.
            int textRight = ring.X - Theme.S(14);          // small gap before the ring
            int textLeft = textRight - textW;
            Theme.TextRight(g, FreeText, Theme.F(10.5f, FontStyle.Bold), Theme.HeaderText,
                new Rectangle(textLeft, Theme.S(38), textW, Theme.S(24)));
            Theme.TextRight(g, TotalText, Theme.F(8.5f), Theme.HeaderSub,
                new Rectangle(textLeft, Theme.S(62), textW, Theme.S(20)));

            // window buttons (top-right)
            DrawWindowButton(g, MinRect, 0, _hoverButton == 0);
            // Close is drawn after minimize; the two rectangles do not overlap, so the order only
            // matters for hover fills.
            DrawWindowButton(g, CloseRect, 1, _hoverButton == 1);
        }

        /// <summary>
        /// kind 0 draws the minimize bar and any other value draws the close cross; hover adds a
        /// rounded background, red for close and translucent white for minimize.
        /// </summary>
        private void DrawWindowButton(Graphics g, Rectangle r, int kind, bool hover)
        {
            if (hover)
            {
                Color hc = (kind == 1) ? Color.FromArgb(220, 68, 68) : Color.FromArgb(40, 255, 255, 255);
                Theme.FillRound(g, r, Theme.S(7), hc);
            }
            Color stroke = hover ? Color.White : Color.FromArgb(190, 241, 245, 249);
            // The pen is at least 1.4 pixels wide, and round caps soften the stroke ends.
            using (Pen p = new Pen(stroke, Math.Max(1.4f, Theme.S(1) + 0.6f)))
            {
                p.StartCap = LineCap.Round; p.EndCap = LineCap.Round;
                // Both glyphs are centred on the button and extend Theme.S(5) from the centre in
                // each direction.
                int cx = r.X + r.Width / 2, cy = r.Y + r.Height / 2;
                int s = Theme.S(5);
                if (kind == 0) // minimize: horizontal line
                {
                    g.DrawLine(p, cx - s, cy, cx + s, cy);
                }
                else           // close: X
                {
                    g.DrawLine(p, cx - s, cy - s, cx + s, cy + s);
                    g.DrawLine(p, cx - s, cy + s, cx + s, cy - s);
                }
            }
        }
    }

    // ---- slim progress line under the header ----
    internal sealed class SlimProgress : Control
    {
        /// <summary>
        /// Drives the busy animation only; Busy starts and stops it, and Dispose releases it.
        /// </summary>
        private readonly Timer _timer;
        private float _value;
        private bool _busy;
        private float _phase;

        public SlimProgress()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw |
                     ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            // The control starts hidden; Value and Busy decide when it shows.
            Height = Theme.S(4);
            Visible = false;
            _timer = new Timer();
            _timer.Interval = 33;
            // Each tick advances the phase by 0.014 and wraps it back into 0..1, so one sweep
            // takes about 72 ticks, roughly 2.4 seconds at 33 ms.
            _timer.Tick += delegate { _phase += 0.014f; if (_phase > 1f) _phase -= 1f; Invalidate(); };
        }

        public float Value
        {
            get { return _value; }
            // Values are clamped to 0..1; while Busy, visibility is left to Busy, otherwise the
            // strip shows only for a value above zero.
            set { _value = Math.Max(0f, Math.Min(1f, value)); if (!_busy) Visible = _value > 0f; Invalidate(); }
        }

        public bool Busy
        {
            get { return _busy; }
            set
            {
                // Setting the same value returns early, so a repeated true does not restart the
                // animation from phase 0.
                if (_busy == value) return;
                // Each change resets the phase, so the band always starts off the left edge, and
                // the timer runs only while busy.
                _busy = value; _phase = 0f; _timer.Enabled = value;
                Visible = value || _value > 0f;
                Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            Rectangle r = ClientRectangle;
            // A zero-size client area returns before any brush is built, since a gradient brush
            // cannot be made over an empty rectangle.
            if (r.Width <= 0 || r.Height <= 0) return;

            using (SolidBrush track = new SolidBrush(Color.FromArgb(226, 232, 240)))
                g.FillRectangle(track, r);

            if (_busy)
            {
                // The band is a quarter of the width or Theme.S(160), whichever is larger; at
                // width 800 that is 200 if Theme.S(160) is smaller.
                int band = Math.Max(Theme.S(160), r.Width / 4);
                // Phase 0 puts the band just off the left edge at x = -band and phase 1 puts it at
                // x = Width, just off the right edge, so the sweep enters and leaves fully.
                int x = (int)(_phase * (r.Width + band) - band);
                Rectangle b = new Rectangle(x, 0, band, r.Height);
                // The brush rectangle extends half a band past each side of the band, so its
                // centre matches the band's centre.
                using (LinearGradientBrush lb = new LinearGradientBrush(
                    new Rectangle(b.X - band / 2, 0, b.Width + band, r.Height),
                    Color.FromArgb(0, Theme.Accent), Theme.Accent, 0f))
                {
                    // The bell shape peaks at the middle of the brush, so the band is solid accent
                    // in its centre and fades toward both ends.
                    lb.SetSigmaBellShape(0.5f);
                    g.FillRectangle(lb, b);
                }
            }
            else if (_value > 0f)
            {
                // When not busy, the filled width is Width times Value truncated; at width 800 and
                // Value 0.25 that is 200 pixels.
                using (SolidBrush fb = new SolidBrush(Theme.Accent))
                    g.FillRectangle(fb, new Rectangle(0, 0, (int)(r.Width * _value), r.Height));
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The timer is a component with its own handle, so it is disposed together with the
            // control.
            if (disposing) _timer.Dispose();
            base.Dispose(disposing);
        }
    }

    internal sealed class TargetEventArgs : EventArgs
    {
        public readonly CleanTarget Target;
        public TargetEventArgs(CleanTarget target) { Target = target; }
    }

    // ---- scrollable list of cleanup targets ----
    internal sealed class RowList : Control
    {
        /// <summary>
        /// Raised after a row's checkbox is toggled; the toggled target is not passed, so handlers
        /// must read Checked from the targets again.
        /// </summary>
        public event EventHandler Changed;
        /// <summary>
        /// Raised when an available row is clicked outside its checkbox area, carrying that row's
        /// target.
        /// </summary>
        public event EventHandler<TargetEventArgs> TargetActivated;

        private readonly List<CleanTarget> _items = new List<CleanTarget>();
        private int _hover = -1;
        private int _scroll;
        private bool _busy;
        /// <summary>
        /// Starts true, so admin badges stay hidden until SetElevated(false) is called.
        /// </summary>
        private bool _elevated = true;

        public RowList()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw |
                     ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = Theme.Bg;
        }

        public void SetItems(List<CleanTarget> items)
        {
            // Copies the entries, so later edits to the caller's list do not show here. Scrolling
            // resets to the top, and the hover index is dropped since its row may be gone.
            _items.Clear(); _items.AddRange(items); _scroll = 0; _hover = -1; Invalidate();
        }

        /// <summary>
        /// While busy, rows drop their hover styling and clicks are ignored; the cursor is only
        /// reset on the next hover change.
        /// </summary>
        public void SetBusy(bool busy) { _busy = busy; Invalidate(); }

        public void SetElevated(bool value) { _elevated = value; Invalidate(); }

        private int RowH { get { return Theme.S(72); } }
        private int Gap { get { return Theme.S(10); } }
        private int ScrollW { get { return Theme.S(8); } }

        private int ContentHeight
        {
            // Rows are separated by gaps but the last row has none below it; with RowH 72 and Gap
            // 10, three rows give 3 * 82 - 10 = 236.
            get { return _items.Count == 0 ? 0 : (_items.Count * (RowH + Gap) - Gap); }
        }

        private int MaxScroll
        {
            // The extra Theme.S(4) leaves a little room below the last row, and the value is never
            // negative, so 0 means everything fits and no scrollbar is drawn.
            get { return Math.Max(0, ContentHeight - Height + Theme.S(4)); }
        }

        private Rectangle RowRect(int index)
        {
            // Rows are laid out from the top and shifted up by the scroll offset; when scrolling
            // is possible they get narrower to make room for the scrollbar and a Theme.S(6) gap.
            return new Rectangle(0, index * (RowH + Gap) - _scroll,
                                 Width - (MaxScroll > 0 ? (ScrollW + Theme.S(6)) : 0), RowH);
        }

        private Rectangle CheckHit(int index)
        {
            Rectangle r = RowRect(index);
            int s = Theme.S(20);
            // This box must match the checkbox position in DrawRow, and it is widened by
            // Theme.S(12) on every side to make an easier click target than the drawn box.
            Rectangle cb = new Rectangle(r.X + Theme.S(20), r.Y + (r.Height - s) / 2, s, s);
            return Rectangle.Inflate(cb, Theme.S(12), Theme.S(12));
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            int hit = -1;
            // The first row containing the point wins; gaps between rows give -1.
            for (int i = 0; i < _items.Count; i++)
            {
                if (RowRect(i).Contains(e.Location)) { hit = i; break; }
            }
            if (hit != _hover)
            {
                _hover = hit;
                // While busy the hand cursor is withheld, since clicks do nothing then.
                Cursor = (hit >= 0 && !_busy) ? Cursors.Hand : Cursors.Default;
                Invalidate();
            }
            base.OnMouseMove(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            if (_hover != -1)
            {
                _hover = -1;
                Cursor = Cursors.Default;
                Invalidate();
            }
            base.OnMouseLeave(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // The clicked row comes from _hover, set by the last mouse move, not from e.Location.
            // While busy, or on an unavailable row, both toggling and activation are ignored.
            // Some hosts (Mono) send the wheel to the focused control only, so a press takes focus.
            Focus();
            if (e.Button == MouseButtons.Left && !_busy && _hover >= 0)
            {
                CleanTarget t = _items[_hover];
                if (t.Available)
                {
                    // The checkbox test uses the enlarged CheckHit area, so a press a little
                    // outside the drawn box still toggles it.
                    if (CheckHit(_hover).Contains(e.Location))
                    {
                        // The flag is changed on the list's target and the row repaints before
                        // Changed is raised.
                        t.Checked = !t.Checked;
                        Invalidate();
                        if (Changed != null) Changed(this, EventArgs.Empty);
                    }
                    else if (TargetActivated != null)
                    {
                        TargetActivated(this, new TargetEventArgs(t));
                    }
                }
            }
            base.OnMouseDown(e);
        }

        protected override void OnResize(EventArgs e)
        {
            // A taller list has a smaller MaxScroll, so the offset is clamped to it again.
            if (_scroll > MaxScroll) _scroll = MaxScroll;
            base.OnResize(e);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            if (MaxScroll > 0)
            {
                // One wheel notch reports a Delta of 120, so each notch moves Theme.S(64) pixels;
                // a positive Delta (wheel up) lowers the offset, and the result is clamped to
                // 0..MaxScroll.
                _scroll -= e.Delta * Theme.S(64) / 120;
                if (_scroll < 0) _scroll = 0;
                if (_scroll > MaxScroll) _scroll = MaxScroll;
                // Rows have moved under the pointer, so hover is cleared; until the mouse moves
                // again a click hits no row.
                _hover = -1;
                Invalidate();
            }
            base.OnMouseWheel(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.Clear(BackColor);

            // An empty list shows a centred placeholder text and no scrollbar.
            if (_items.Count == 0)
            {
                Theme.TextCenter(g, "没有可清理的项目", Theme.F(10f), Theme.Faint, ClientRectangle);
                return;
            }

            for (int i = 0; i < _items.Count; i++)
            {
                Rectangle rr = RowRect(i);
                // Rows more than Theme.S(10) outside the visible area are skipped; the rest are
                // drawn even when partly clipped.
                if (rr.Bottom < -Theme.S(10) || rr.Y > Height + Theme.S(10)) continue;
                DrawRow(g, _items[i], rr, i == _hover);
            }

            DrawScrollbar(g);
        }

        private void DrawRow(Graphics g, CleanTarget t, Rectangle r, bool hover)
        {
            int radius = Theme.S(11);
            // Busy mode draws every row in its resting colours, even the one under the pointer.
            Color fill = (hover && !_busy) ? Theme.CardHover : Theme.Card;
            Color border = (hover && !_busy) ? Theme.BorderHover : Theme.Border;
            // A checked, available row gets a border pulled 30% toward the target's accent colour.
            if (t.Checked && t.Available) border = Theme.Blend(border, t.Accent, 0.30f);
            Theme.FillRound(g, r, radius, fill);
            Theme.StrokeRound(g, r, radius, border, 1f);

            // checkbox
            int cs = Theme.S(20);
            // Same box as CheckHit before its enlargement; changing one without the other makes
            // clicks miss the drawn checkbox.
            Rectangle cb = new Rectangle(r.X + Theme.S(20), r.Y + (r.Height - cs) / 2, cs, cs);
            if (!t.Available)
            {
                Theme.FillRound(g, cb, Theme.S(6), Color.FromArgb(241, 244, 248));
                Theme.StrokeRound(g, cb, Theme.S(6), Theme.Border, 1f);
            }
            else if (t.Checked)
            {
                Theme.FillRound(g, cb, Theme.S(6), t.Accent);
                using (Pen p = new Pen(Color.White, Math.Max(1.8f, Theme.S(2))))
                {
                    p.StartCap = LineCap.Round; p.EndCap = LineCap.Round; p.LineJoin = LineJoin.Round;
                    float bx = cb.X, by = cb.Y, bs = cb.Width;
                    g.DrawLines(p, new PointF[] {
                        new PointF(bx + bs * 0.27f, by + bs * 0.53f),
                        new PointF(bx + bs * 0.44f, by + bs * 0.70f),
                        new PointF(bx + bs * 0.75f, by + bs * 0.32f)
                    });
                }
            }
            else
            {
                Theme.FillRound(g, cb, Theme.S(6), Color.White);
                Theme.StrokeRound(g, cb, Theme.S(6), Theme.BorderHover, 1.4f);
            }

            // icon badge
            int iconSize = Theme.S(40);
            Rectangle ir = new Rectangle(cb.Right + Theme.S(16), r.Y + (r.Height - iconSize) / 2, iconSize, iconSize);
            // The icon badge uses alpha 30 for available targets and 16 for unavailable ones, so
            // unavailable rows look fainter.
            int a = t.Available ? 30 : 16;
            Theme.FillRound(g, ir, iconSize / 2, Color.FromArgb(a, t.Accent));
            Theme.TextCenter(g, t.Glyph, Theme.F(11f, FontStyle.Bold), t.Available ? t.Accent : Theme.Faint, ir);

            // size / count (right aligned)
            int rightPad = Theme.S(16) + Theme.S(24);
            int sizeW = Theme.S(110);
            Rectangle sr = new Rectangle(r.Right - rightPad - sizeW, r.Y + Theme.S(13), sizeW, Theme.S(24));
            Rectangle cr = new Rectangle(r.Right - rightPad - sizeW, r.Y + Theme.S(38), sizeW, Theme.S(20));
            string sizeTxt, cntTxt;
            Color sizeCol = Theme.Text;
            // Cases are checked in order: unavailable, not yet scanned, empty-folder targets
            // showing a folder count, then all others showing total size and file count; zero
            // results are drawn faint.
            if (!t.Available) { sizeTxt = "不可用"; cntTxt = "路径不存在"; sizeCol = Theme.Faint; }
            else if (!t.Scanned) { sizeTxt = "—"; cntTxt = "尚未扫描"; sizeCol = Theme.Faint; }
            else if (t.Kind == TargetKind.EmptyFolders) { sizeTxt = Theme.FormatCount(t.Count) + " 个"; cntTxt = "空文件夹"; sizeCol = t.Count > 0 ? Theme.Text : Theme.Faint; }
            else { sizeTxt = Theme.FormatSize(t.Size); cntTxt = Theme.FormatCount(t.Count) + " 个文件"; sizeCol = t.Size > 0 ? Theme.Text : Theme.Faint; }
            Theme.TextRight(g, sizeTxt, Theme.F(10f, FontStyle.Bold), sizeCol, sr);
            Theme.TextRight(g, cntTxt, Theme.F(8f), Theme.Faint, cr);

            // texts (left)
            int textLeft = ir.Right + Theme.S(14);
            // The text spans from textLeft to Theme.S(12) before the size column.
            int textW = sr.X - textLeft - Theme.S(12);
            Rectangle tr = new Rectangle(textLeft, r.Y + Theme.S(12), textW, Theme.S(24));
            Theme.TextLeft(g, t.Title, Theme.F(10.5f, FontStyle.Bold), t.Available ? Theme.Text : Theme.Faint, tr);

            // The badge starts Theme.S(8) after the measured title width, so it follows the title
            // text rather than the full text rectangle.
            int badgeX = textLeft + TextRenderer.MeasureText(t.Title, Theme.F(10.5f, FontStyle.Bold)).Width + Theme.S(8);
            // The admin badge wins over the danger badge, so a row shows at most one badge.
            if (t.RequiresAdmin && !_elevated)
            {
                DrawBadge(g, new Point(badgeX, r.Y + Theme.S(15)), "需管理员", Theme.Warn);
            }
            else if (t.Danger)
            {
                DrawBadge(g, new Point(badgeX, r.Y + Theme.S(15)), "谨慎", Theme.Danger);
            }

            Theme.TextLeft(g, t.Description, Theme.F(8.5f), Theme.SubText,
                new Rectangle(textLeft, r.Y + Theme.S(37), textW, Theme.S(22)));

            // drill-in chevron at the far right edge of the row — faint while busy
            int ch = Theme.S(24);
            // The chevron sits in the Theme.S(24) space that rightPad keeps clear to the right of
            // the size column.
            int cx = r.Right - Theme.S(16) - ch / 2;
            int cy = r.Y + r.Height / 2;
            using (Pen p = new Pen((hover && !_busy) ? Theme.Accent : Theme.Faint, Math.Max(1.4f, Theme.S(1) + 0.6f)))
            {
                p.StartCap = LineCap.Round; p.EndCap = LineCap.Round; p.LineJoin = LineJoin.Round;
                g.DrawLines(p, new PointF[] {
                    new PointF(cx - Theme.S(3), cy - Theme.S(6)),
                    new PointF(cx + Theme.S(3), cy),
                    new PointF(cx - Theme.S(3), cy + Theme.S(6))
                });
            }
        }

        private void DrawBadge(Graphics g, Point p, string text, Color color)
        {
            Font f = Theme.F(7.5f, FontStyle.Bold);
            Size ts = TextRenderer.MeasureText(text, f);
            // The pill is Theme.S(14) wider than the measured text and has a fixed height, with a
            // radius of half that height for round ends.
            Rectangle br = new Rectangle(p.X, p.Y, ts.Width + Theme.S(14), Theme.S(18));
            Theme.FillRound(g, br, Theme.S(9), Color.FromArgb(26, color));
            Theme.TextCenter(g, text, f, color, br);
        }

        private void DrawScrollbar(Graphics g)
        {
            if (MaxScroll <= 0) return;
            int sw = ScrollW;
            int x = Width - sw - Theme.S(2);
            Rectangle track = new Rectangle(x, 0, sw, Height);
            Theme.FillRound(g, track, sw / 2, Color.FromArgb(236, 240, 245));

            int contentH = ContentHeight;
            // The thumb height is the visible fraction of the content, at least Theme.S(40); with
            // Height 300 and content 600 it is 150.
            int thumbH = Math.Max(Theme.S(40), (int)((float)Height * Height / Math.Max(1, contentH)));
            if (thumbH > Height) thumbH = Height;
            int trackH = Height - thumbH;
            // The scroll offset maps linearly onto the free track; in the example above, scrolling
            // halfway puts the thumb at 75.
            int thumbY = (MaxScroll == 0) ? 0 : (int)((float)_scroll / MaxScroll * trackH);
            Rectangle thumb = new Rectangle(x, thumbY, sw, thumbH);
            Theme.FillRound(g, thumb, sw / 2, Color.FromArgb(190, 203, 213, 225));
        }
    }
}
