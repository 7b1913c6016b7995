/*
 * Defines a list control that draws its own header, rows and scrollbar, and raises EntryActivated
 * when a row is double-clicked. Callers add rows through Append, which also keeps a running total
 * of sizes, and may call SortEntries to order them by size. All geometry comes from one pixel
 * offset, _scroll, which ScrollTo keeps within 0..MaxScroll. RowRect, ThumbRect and HitTest all
 * derive positions from that offset, so painting and mouse handling agree. The wheel, the keys,
 * thumb dragging and track clicks change _scroll only through ScrollTo, which repaints when the
 * value actually changes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace CleanC
{
    /// <summary>Event data for an activated entry.</summary>
    internal sealed class EntryEventArgs : EventArgs
    {
        /// <summary>
        /// These fields are copied from the CleanEntry when the row is activated, so handlers get
        /// the path and its kind rather than the list's entry object.
        /// </summary>
        public readonly string Path;
        public readonly bool IsDirectory;
        public EntryEventArgs(string path, bool isDirectory) { Path = path; IsDirectory = isDirectory; }
    }

    /// <summary>Custom virtualised list — no native scrollbar, from-scratch drawing.</summary>
    internal sealed class EntryList : Control
    {
        /// <summary>
        /// Rows are kept in display order. _scroll is the pixel offset of the view's top edge into
        /// the rows, and _hover is the row index under the mouse, or -1 when there is none.
        /// </summary>
        private readonly List<CleanEntry> _entries = new List<CleanEntry>();
        private int _scroll;
        private int _hover = -1;
        /// <summary>
        /// The total is only added to, in Append. Nothing in this class removes rows.
        /// </summary>
        private long _totalSize;
        private Color _accent = Theme.Accent;
        private string _emptyText = "正在读取文件列表…";
        /// <summary>
        /// These record the mouse Y and the scroll offset at the moment the thumb was pressed. Each
        /// move is applied relative to that starting point rather than added up step by step.
        /// </summary>
        private bool _dragging;
        private int _dragY;
        private int _dragScroll;

        public event EventHandler<EntryEventArgs> EntryActivated;

        public EntryList()
        {
            // Selectable together with TabStop lets the control take focus, so OnKeyDown receives
            // the scroll keys. The buffering flags suit an OnPaint that redraws the whole surface.
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.Selectable
                | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = Color.White;
            TabStop = true;
        }

        public int Count { get { return _entries.Count; } }
        public long TotalSize { get { return _totalSize; } }

        public void SetAccent(Color color) { _accent = color; Invalidate(); }
        public void SetEmptyText(string text) { _emptyText = text; Invalidate(); }

        public void Append(List<CleanEntry> items)
        {
            // A null or empty batch returns without a repaint. Null items inside a batch are
            // skipped and do not count toward TotalSize.
            if (items == null || items.Count == 0) return;
            for (int i = 0; i < items.Count; i++)
            {
                CleanEntry entry = items[i];
                if (entry == null) continue;
                _entries.Add(entry);
                _totalSize += entry.Size;
            }
            Invalidate();
        }

        public void SortEntries()
        {
            // Rows are ordered largest size first, and equal sizes fall back to case-insensitive
            // path order. For example, a 5 row, a 9 row "b" and a 9 row "A" sort as 9 A, 9 b, 5.
            _entries.Sort(delegate (CleanEntry a, CleanEntry b)
            {
                int c = b.Size.CompareTo(a.Size);
                return c != 0 ? c : string.Compare(a.Path, b.Path, StringComparison.OrdinalIgnoreCase);
            });
            // Sorting moves rows to new indices, so the scroll offset and the hover index are
            // reset rather than left pointing at different rows.
            _scroll = 0;
            _hover = -1;
            Invalidate();
        }

        private int RowH { get { return Theme.S(46); } }
        private int HeaderH { get { return Theme.S(30); } }
        private int ScrollW { get { return Theme.S(5); } }
        /// <summary>
        /// ViewHeight is the rows area below the header, minus 2, and never below 0. MaxScroll is
        /// how far the content overflows that area: for example, 10 rows of 46 give 460, and a 300
        /// view gives a MaxScroll of 160.
        /// </summary>
        private int ViewHeight { get { return Math.Max(0, Height - HeaderH - 2); } }
        private int ContentHeight { get { return _entries.Count * RowH; } }
        private int MaxScroll { get { return Math.Max(0, ContentHeight - ViewHeight); } }

        private Rectangle RowRect(int index)
        {
            // When the content overflows, rows stop short of the scrollbar column. Otherwise they
            // span the width minus a margin on each side. The top is shifted by -_scroll, so early
            // rows rise above the header as the list scrolls.
            int right = Width - Theme.S(10) - (MaxScroll > 0 ? ScrollW + Theme.S(10) : 0);
            return new Rectangle(Theme.S(10), HeaderH + index * RowH - _scroll, Math.Max(0, right - Theme.S(10)), RowH);
        }

        private Rectangle TrackRect
        {
            get
            {
                int x = Width - Theme.S(9) - ScrollW;
                return new Rectangle(x, HeaderH + Theme.S(6), ScrollW, Math.Max(0, Height - HeaderH - Theme.S(12)));
            }
        }

        private int ThumbHeight
        {
            get
            {
                Rectangle track = TrackRect;
                if (track.Height <= 0) return 0;
                // The thumb length is ViewHeight squared over ContentHeight, which is the visible
                // fraction of a track about the height of the view. For example, a 300 view over
                // 900 of content gives 100. The result is capped at the track length and then
                // raised to the minimum.
                int h = (int)(((float)ViewHeight * ViewHeight) / Math.Max(1, ContentHeight));
                return Math.Max(Theme.S(36), Math.Min(track.Height, h));
            }
        }

        private Rectangle ThumbRect
        {
            get
            {
                Rectangle track = TrackRect;
                int th = ThumbHeight;
                int travel = track.Height - th;
                // The thumb's top moves over travel (the track minus the thumb) in proportion to
                // _scroll over MaxScroll. For example, scroll 80 of 160 with a travel of 200 puts
                // it 100 below the track top. With nothing to scroll, it stays at the top.
                int y = MaxScroll == 0 || travel <= 0
                    ? track.Y
                    : track.Y + (int)(((float)_scroll / MaxScroll) * travel);
                return new Rectangle(track.X, y, track.Width, th);
            }
        }

        private int HitTest(Point p)
        {
            // The row index is computed from the content Y. For example, a point 50 below the
            // header with scroll 100 gives 150/46, which is row 3. The RowRect check then rejects
            // points in the side margins or the scrollbar column.
            if (p.Y < HeaderH || _entries.Count == 0) return -1;
            int index = (p.Y - HeaderH + _scroll) / RowH;
            if (index < 0 || index >= _entries.Count) return -1;
            return RowRect(index).Contains(p) ? index : -1;
        }

        private void ScrollTo(int value)
        {
            // ScrollTo clamps the value to 0..MaxScroll and skips the repaint when the clamped
            // value equals the current one.
            int max = MaxScroll;
            if (value < 0) value = 0;
            if (value > max) value = max;
            if (value == _scroll) return;
            _scroll = value;
            Invalidate();
        }

        protected override void OnResize(EventArgs e)
        {
            // A taller list has a smaller MaxScroll, so the offset is clamped to it again.
            ScrollTo(_scroll);
            base.OnResize(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // While dragging, mouse movement is scaled by MaxScroll over travel. For example,
            // moving 50 with MaxScroll 160 and a travel of 200 scrolls 40 past the offset where
            // the drag began.
            if (_dragging)
            {
                Rectangle track = TrackRect;
                int travel = track.Height - ThumbHeight;
                if (travel > 0)
                    ScrollTo(_dragScroll + (int)(((float)(e.Y - _dragY) * MaxScroll) / travel));
            }
            else
            {
                int hover = HitTest(e.Location);
                if (hover != _hover) { _hover = hover; Invalidate(); }
                // The hand cursor is shown both over rows and over the thumb. Hover is not updated
                // during a drag.
                Cursor = ThumbRect.Contains(e.Location) || hover >= 0 ? Cursors.Hand : Cursors.Default;
            }
            base.OnMouseMove(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            if (_hover != -1) { _hover = -1; Invalidate(); }
            // During a drag the mouse is captured and the move handler leaves the cursor alone, so
            // leaving the control does not reset it either.
            if (!_dragging) Cursor = Cursors.Default;
            base.OnMouseLeave(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // Focus is taken on any left press, so the arrow and page keys work right after a
                // click.
                Focus();
                // A press on the thumb starts a drag and captures the mouse, so moves outside the
                // control still arrive. A press elsewhere on the track jumps so that the middle of
                // the thumb lands under the pointer.
                if (MaxScroll > 0 && ThumbRect.Contains(e.Location))
                {
                    _dragging = true;
                    _dragY = e.Y;
                    _dragScroll = _scroll;
                    Capture = true;
                }
                else if (MaxScroll > 0 && TrackRect.Contains(e.Location))
                {
                    Rectangle track = TrackRect;
                    int travel = track.Height - ThumbHeight;
                    if (travel > 0)
                        ScrollTo((int)(((float)(e.Y - track.Y - ThumbHeight / 2) / travel) * MaxScroll));
                }
            }
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (_dragging) { _dragging = false; Capture = false; }
            base.OnMouseUp(e);
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            int index = HitTest(e.Location);
            // Only a left double-click on a row raises the event, and nothing is raised when no
            // handler is attached.
            if (e.Button == MouseButtons.Left && index >= 0 && EntryActivated != null)
            {
                CleanEntry entry = _entries[index];
                EntryActivated(this, new EntryEventArgs(entry.Path, entry.IsDirectory));
            }
            base.OnMouseDoubleClick(e);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            if (MaxScroll > 0)
            {
                // A Delta of 120, one standard notch, scrolls by Theme.S(64), and other deltas
                // scale in proportion. Hover is cleared because a different row is now under the
                // pointer, until the mouse next moves.
                ScrollTo(_scroll - (e.Delta * Theme.S(64)) / 120);
                _hover = -1;
            }
            base.OnMouseWheel(e);
        }

        protected override bool IsInputKey(Keys keyData)
        {
            // Returning true for these keys lets them reach OnKeyDown instead of being used for
            // focus navigation.
            switch (keyData)
            {
                case Keys.Up: case Keys.Down: case Keys.PageUp: case Keys.PageDown: case Keys.Home: case Keys.End:
                    return true;
            }
            return base.IsInputKey(keyData);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // A page is the view height minus one row, so one row of context stays on screen, and
            // it is never less than one row. For example, a 300 view with 46 rows pages by 254.
            int page = Math.Max(RowH, ViewHeight - RowH);
            if (e.KeyCode == Keys.Down) ScrollTo(_scroll + RowH);
            else if (e.KeyCode == Keys.Up) ScrollTo(_scroll - RowH);
            else if (e.KeyCode == Keys.PageDown) ScrollTo(_scroll + page);
            else if (e.KeyCode == Keys.PageUp) ScrollTo(_scroll - page);
            else if (e.KeyCode == Keys.End) ScrollTo(MaxScroll);
            else if (e.KeyCode == Keys.Home) ScrollTo(0);
            else base.OnKeyDown(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;

            var bounds = new Rectangle(0, 0, Width - 1, Height - 1);
            using (GraphicsPath round = Theme.Round(bounds, Theme.S(12)))
            {
                // Everything up to the outline is clipped to the rounded shape, so fills and rows
                // do not paint into the corners.
                g.SetClip(round);
                using (var fill = new SolidBrush(Color.White)) g.FillRectangle(fill, bounds);
                using (var head = new SolidBrush(Color.FromArgb(248, 250, 252)))
                    g.FillRectangle(head, new Rectangle(1, 1, Width - 2, HeaderH));

                Theme.TextLeft(g, "名称 / 位置", Theme.F(8f, FontStyle.Bold), Theme.Faint,
                    new Rectangle(Theme.S(18), 0, Theme.S(220), HeaderH));
                Theme.TextRight(g, "大小", Theme.F(8f, FontStyle.Bold), Theme.Faint,
                    new Rectangle(Width - Theme.S(18) - Theme.S(100), 0, Theme.S(100), HeaderH));
                using (var pen = new Pen(Theme.Border, 1f)) g.DrawLine(pen, 1, HeaderH, Width - 2, HeaderH);

                if (_entries.Count == 0)
                {
                    var area = new Rectangle(Theme.S(28), HeaderH + Theme.S(4), Width - Theme.S(56), Math.Max(1, ViewHeight - Theme.S(8)));
                    TextRenderer.DrawText(g, _emptyText, Theme.F(9.5f), area, Theme.Faint,
                        TextFormatFlags.NoPrefix | TextFormatFlags.HorizontalCenter |
                        TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak | TextFormatFlags.NoPadding);
                }
                else
                {
                    // Only rows that intersect the view are drawn. For example, scroll 100 with 46
                    // px rows starts at index 2. A row scrolled partly above the view is cut at the
                    // column header instead of painting over it.
                    g.SetClip(new Rectangle(0, HeaderH + 1, Width, ViewHeight), CombineMode.Intersect);
                    int first = _scroll / RowH;
                    int last = Math.Min(_entries.Count - 1, (_scroll + ViewHeight) / RowH);
                    for (int i = first; i <= last; i++)
                        DrawEntry(g, _entries[i], RowRect(i), i == _hover);
                }

                DrawScrollbar(g);
                // The clip is cleared before the outline is stroked, so the border line is drawn
                // whole.
                g.ResetClip();
            }
            Theme.StrokeRound(g, bounds, Theme.S(12), Theme.Border, 1f);
        }

        private void DrawEntry(Graphics g, CleanEntry entry, Rectangle r, bool hover)
        {
            if (hover)
            {
                // The hover background is a rounded fill inset slightly from the row rectangle.
                Rectangle wash = Rectangle.Inflate(r, -Theme.S(2), -Theme.S(1));
                Theme.FillRound(g, wash, Theme.S(8), Color.FromArgb(245, 248, 252));
            }

            int badge = Theme.S(26);
            var badgeRect = new Rectangle(r.X + Theme.S(8), r.Y + (r.Height - badge) / 2, badge, badge);
            // The badge background is the accent color at alpha 26 out of 255, a light tint, and
            // the glyph on top is drawn in the full accent color.
            Theme.FillRound(g, badgeRect, Theme.S(7), Color.FromArgb(26, _accent));
            Theme.TextCenter(g, entry.IsDirectory ? "夹" : "文", Theme.F(8.5f, FontStyle.Bold), _accent, badgeRect);

            int sizeW = Theme.S(110);
            int sizeX = r.Right - Theme.S(12) - sizeW;
            // Folders show a fixed label in the fainter color in place of a size.
            Theme.TextRight(g, entry.IsDirectory ? "文件夹" : Theme.FormatSize(entry.Size), Theme.F(9f, FontStyle.Bold),
                entry.IsDirectory ? Theme.Faint : Theme.SubText, new Rectangle(sizeX, r.Y, sizeW, r.Height));

            int textX = badgeRect.Right + Theme.S(12);
            int textW = Math.Max(0, sizeX - textX - Theme.S(12));
            string name = string.Empty, parent = string.Empty;
            // Path parsing can throw on unusual paths. When it does, or when there is no file-name
            // part, as with a root or a trailing separator, the full path is used as the name.
            // GetDirectoryName returns null for a root, and that becomes an empty second line.
            try { name = System.IO.Path.GetFileName(entry.Path); parent = System.IO.Path.GetDirectoryName(entry.Path); }
            catch (Exception) { }
            if (string.IsNullOrEmpty(name)) name = entry.Path;
            if (parent == null) parent = string.Empty;
            Theme.TextLeft(g, name, Theme.F(9.5f, FontStyle.Bold), Theme.Text,
                new Rectangle(textX, r.Y + Theme.S(5), textW, Theme.S(20)));
            Theme.TextLeft(g, parent, Theme.F(7.8f), Theme.Faint,
                new Rectangle(textX, r.Y + Theme.S(24), textW, Theme.S(17)));

            using (var pen = new Pen(Color.FromArgb(238, 242, 247), 1f))
                g.DrawLine(pen, r.X + Theme.S(8), r.Bottom - 1, r.Right - Theme.S(8), r.Bottom - 1);
        }

        private void DrawScrollbar(Graphics g)
        {
            // No track or thumb is drawn when all rows fit, which matches the mouse handlers
            // ignoring the track in that case.
            if (MaxScroll <= 0) return;
            Rectangle track = TrackRect;
            Theme.FillRound(g, track, ScrollW / 2, Color.FromArgb(238, 242, 247));
            Rectangle thumb = ThumbRect;
            Theme.FillRound(g, thumb, ScrollW / 2, Color.FromArgb(180, 203, 213, 225));
        }
    }
}
