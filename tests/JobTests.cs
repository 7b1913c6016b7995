/*
 * Drives each job end to end on a real MainForm or DetailForm over a disposable file tree from
 * MakeTree. Private fields and methods are reached by name through Ui, and mouse and key input is
 * fed straight into the controls' handlers. Background work is awaited by handing Ui.Pump the
 * condition that _busy has cleared. Dialogs opened by a click are answered by handlers registered
 * with Ui.WhenOpen before that click.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace CleanC.Tests
{
    /// <summary>One test for each job of shared/JOBS.md, through MainForm as the program starts it.</summary>
    public class JobTests
    {
        /// <summary>UserTemp holds 1.5 KB in two files and two nested empty folders; Windows\Temp 2000 bytes.</summary>
        static Tree MakeTree()
        {
            // The sizes are chosen so the totals are easy to trace: the user-temp card sees 1000 +
            // 500 = 1500 bytes, and Prefetch mixes a .pf file with a .txt file so the file pattern
            // can be checked.
            Tree tree = new Tree();
            tree.File(@"UserTemp/a.tmp", 1000);
            tree.File(@"UserTemp/sub/b.log", 500);
            // Two nested folders with nothing in them, which the empty-folders card counts as two.
            tree.Dir(@"UserTemp/emptyA/emptyB");
            tree.File(@"Windows/Temp/setup.log", 2000);
            tree.File(@"Windows/Prefetch/APP.EXE-1.pf", 300);
            tree.File(@"Windows/Prefetch/readme.txt", 10);
            return tree;
        }

        static MainForm Open()
        {
            MainForm form = new MainForm();
            form.Show();
            return form;
        }

        static CleanTarget Card(MainForm form, string title)
        {
            // Single throws if no card, or more than one, has this title, so a renamed card fails
            // the test loudly.
            return Ui.Get<List<CleanTarget>>(form, "_targets").Single(t => t.Title == title);
        }

        static void Scan(MainForm form)
        {
            Ui.Get<RoundButton>(form, "_btnScan").PerformClick();
            // The asserts that follow read finished sizes only because the pump waits until _busy
            // is false again.
            Ui.Pump(() => !Ui.Get<bool>(form, "_busy"));
        }

        [Fact]
        public void Start_ShowsTheFourteenCardsWithAllButTwoChecked()
        {
            using (MakeTree())
            using (MainForm form = Open())
            {
                List<CleanTarget> targets = Ui.Get<List<CleanTarget>>(form, "_targets");
                Assert.Equal(14, targets.Count);
                Assert.Equal(new[] { "字体缓存", "商店应用缓存" }, targets.Where(t => !t.Checked).Select(t => t.Title));
                // No scan has run yet, so the twelve checked cards add up to 0 B.
                Assert.Equal("已选 12 项 · 预计可释放 0 B", Ui.Call(form, "SummaryText"));
            }
        }

        [Fact]
        public void Scan_MeasuresEveryCard()
        {
            using (MakeTree())
            using (MainForm form = Open())
            {
                Scan(form);
                CleanTarget temp = Card(form, "用户临时文件");
                // 1000 bytes of a.tmp plus 500 of sub/b.log; the empty folders add neither size
                // nor count.
                Assert.Equal(1500, temp.Size);
                Assert.Equal(2, temp.Count);
                Assert.False(Card(form, "Windows 更新缓存").Available);
                Assert.Equal(2, Card(form, "空文件夹").Count);
                // The summary total is 1500 + 2000 + 300 = 3800 bytes, which is 3.7 KB at 1024
                // bytes per KB; readme.txt is not counted because the prefetch card matches only
                // .pf files.
                Assert.True(Card(form, "回收站").Available);
                // Checked and available: both temp cards, the bin, thumbnails, prefetch, empty folders.
                Assert.Equal("扫描完成 · 已选 6 项 · 共 3.7 KB", Ui.Call(form, "SummaryText"));
            }
        }

        [Fact]
        public void Choose_ACheckboxClickTogglesTheCard()
        {
            using (MakeTree())
            using (MainForm form = Open())
            {
                RowList list = Ui.Get<RowList>(form, "_list");
                // x 30, y 36 falls on the first card's checkbox; the move comes before the press,
                // as in a real click.
                Ui.Mouse(list, "OnMouseMove", 30, 36);
                Ui.Mouse(list, "OnMouseDown", 30, 36);
                Assert.False(Card(form, "用户临时文件").Checked);
                // One fewer checked card than at start, and still 0 B because nothing has been
                // scanned.
                Assert.Equal("已选 11 项 · 预计可释放 0 B", Ui.Call(form, "SummaryText"));
            }
        }

        [Fact]
        public void ViewFiles_ACardClickListsItsFilesLargestFirst()
        {
            using (MakeTree())
            using (MainForm form = Open())
            {
                List<string> names = null;
                string summary = null;
                using (Ui.WhenOpen<DetailForm>(detail =>
                {
                    // The handler returns false while Ui.Loaded says the file list is still
                    // loading, and reads nothing until then.
                    if (!Ui.Loaded(detail)) return false;
                    EntryList entries = Ui.Get<EntryList>(detail, "_list");
                    names = Ui.Get<List<CleanEntry>>(entries, "_entries").Select(e => Path.GetFileName(e.Path)).ToList();
                    summary = (string)Ui.Call(detail, "SummaryText");
                    Ui.Call(detail, "OnKeyDown", new KeyEventArgs(Keys.Escape));
                    return true;
                }))
                {
                    RowList list = Ui.Get<RowList>(form, "_list");
                    // x 300 on the first card is off its checkbox, so the press opens the card's
                    // files instead of toggling it.
                    Ui.Mouse(list, "OnMouseMove", 300, 36);
                    Ui.Mouse(list, "OnMouseDown", 300, 36);
                }
                // a.tmp at 1000 bytes comes before b.log at 500.
                Assert.Equal(new[] { "a.tmp", "b.log" }, names);
                Assert.Equal("共 2 个文件 · 1.5 KB", summary);
            }
        }

        [Fact]
        public void OpenLocation_ADoubleClickHandsOnTheRowsPathAndKind()
        {
            using (MakeTree())
            using (DetailForm detail = new DetailForm(Catalog.Create()[0]))
            {
                detail.Show();
                Ui.Pump(() => Ui.Loaded(detail));
                EntryList list = Ui.Get<EntryList>(detail, "_list");
                EntryEventArgs opened = null;
                list.EntryActivated += (s, e) => opened = e;
                // The first row, below the 30 px column header.
                Ui.Mouse(list, "OnMouseDoubleClick", 100, 50, 2);
                Assert.Equal("a.tmp", Path.GetFileName(opened.Path));
                Assert.False(opened.IsDirectory);
            }
        }

        [Fact]
        public void Clean_EmptiesTheCheckedCardsAfterConfirmation()
        {
            using (Tree tree = MakeTree())
            using (MainForm form = Open())
            {
                Scan(form);
                // Presses the dialog's accept button as soon as it opens, so the clean goes ahead.
                using (Ui.WhenOpen<ConfirmDialog>(dlg => { ((RoundButton)dlg.AcceptButton).PerformClick(); return true; }))
                    Ui.Get<RoundButton>(form, "_btnClean").PerformClick();
                // Cleaning is awaited like scanning, by waiting for _busy to clear before the disk
                // is checked.
                Ui.Pump(() => !Ui.Get<bool>(form, "_busy"));

                // The folders themselves stay; their files and emptied subfolders go.
                Assert.Empty(Directory.GetFileSystemEntries(tree.Dir("UserTemp")));
                Assert.Empty(Directory.GetFileSystemEntries(tree.Dir("Windows/Temp")));
                // The prefetch card matches *.pf only.
                Assert.Equal(new[] { "readme.txt" }, Directory.GetFiles(tree.Dir("Windows/Prefetch")).Select(Path.GetFileName));
                Assert.Equal(0, Card(form, "用户临时文件").Size);
                // The freed total is the same 3800 bytes the scan summed.
                Assert.Equal("清理完成 · 释放 3.7 KB", Ui.Call(form, "SummaryText"));
            }
        }

        [Fact]
        public void WindowChrome_HeaderButtonsMinimizeAndCloseAndAPressDrags()
        {
            using (MakeTree())
            using (MainForm form = Open())
            {
                bool minimized = false, closed = false;
                form.FormClosed += (s, e) => closed = true;
                HeaderBar header = Ui.Get<HeaderBar>(form, "_header");
                // Xvfb has no window manager to iconify the window, so the request itself is checked.
                header.MinimizeRequested += (s, e) => minimized = true;
                // Away from the buttons the press goes to Native.DragWindow, which must not throw.
                Ui.Mouse(header, "OnMouseDown", 400, 60);
                // Steps left from the right edge past a 16 px margin, a 38 px slot and a 46 px
                // slot, then 19 px back in, landing inside the button the test expects to
                // minimize.
                Ui.Mouse(header, "OnMouseDown", header.Width - 16 - 38 - 46 + 19, 26);
                Assert.True(minimized);
                // The 16 px margin plus 19 px lands inside the 38 px slot at the far right.
                Ui.Mouse(header, "OnMouseDown", header.Width - 16 - 19, 26);
                Assert.True(closed);
            }
        }
    }
}
