/*
 * Checks the rules beneath the jobs one at a time: PathUtil's expansion of environment variables
 * and wildcard segments, DiskCleaner's profile guard and empty-folder removal, TargetLister's
 * entry cap, and how RowList and EntryList treat presses, busy state, replaced items and
 * scrolling. Each test builds its own Tree, and the path assertions expect %LOCALAPPDATA% and
 * %SystemRoot% to resolve to its Local and Windows folders. Folder builds a bare card of a given
 * kind over given paths, so the cleaner and lister can be driven without the catalog.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace CleanC.Tests
{
    /// <summary>The rules the jobs rest on: path expansion, the cleaner's guards and the main window's choices.</summary>
    public class RuleTests
    {
        static CleanTarget Folder(TargetKind kind, params string[] paths)
        {
            // The title is never read by these tests; only Kind and Paths drive the cleaner and
            // the lister.
            return new CleanTarget { Title = "t", Kind = kind, Paths = paths };
        }

        [Fact]
        public void Expand_WildcardSegmentsMatchOnlyExistingPaths()
        {
            using (Tree tree = new Tree())
            {
                tree.Dir(@"Local/Google/Chrome/User Data/Default/Cache");
                tree.Dir(@"Local/Google/Chrome/User Data/Profile 1/Cache");
                // System Profile has no Cache folder, so the starred segment must skip it.
                tree.Dir(@"Local/Google/Chrome/User Data/System Profile");
                tree.File(@"Windows/Prefetch/A.pf", 1);
                tree.File(@"Windows/Prefetch/b.txt", 1);

                // Backslashes become slashes and the results are sorted, so the comparison holds
                // whatever separator and order Expand returns.
                List<string> caches = PathUtil.Expand(@"%LOCALAPPDATA%\Google\Chrome\User Data\*\Cache")
                    .Select(p => p.Replace('\\', '/')).OrderBy(p => p).ToList();
                Assert.Equal(new[]
                {
                    tree.Root + "/Local/Google/Chrome/User Data/Default/Cache",
                    tree.Root + "/Local/Google/Chrome/User Data/Profile 1/Cache"
                }, caches);
                // *.pf in the last segment keeps A.pf and drops b.txt.
                Assert.Equal(new[] { "A.pf" }, PathUtil.Expand(@"%SystemRoot%\Prefetch\*.pf").Select(p => p.Replace('\\', '/').Split('/').Last()));
                // A star in the first segment has no folder to search.
                Assert.Empty(PathUtil.Expand("*"));
            }
        }

        [Fact]
        public void Clean_LeavesAFolderCardPointedAtTheUserProfileAlone()
        {
            string profile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            Assert.True(Directory.Exists(profile));
            // A cancelled token makes the walk throw before its first delete, so a guard that
            // let the profile through fails here without touching a file.
            using (CancellationTokenSource cts = new CancellationTokenSource())
            {
                cts.Cancel();
                int failed;
                // Zero freed is expected when the profile is refused; the failed count is not
                // checked.
                Assert.Equal(0, DiskCleaner.Clean(Folder(TargetKind.DirectoryContents, profile), cts.Token, out failed));
            }
        }

        [Fact]
        public void EmptyFolders_AreFoundDeepestFirstAndAllRemoved()
        {
            using (Tree tree = new Tree())
            {
                // Under Temp, a/b/c is a chain of three empty folders, d holds keep.txt so d
                // itself is not empty, and d/e is empty.
                string root = tree.Dir("Temp");
                tree.Dir("Temp/a/b/c");
                tree.File("Temp/d/keep.txt", 1);
                tree.Dir("Temp/d/e");

                List<string> found = PathUtil.FindEmptyDirs(root, CancellationToken.None)
                    .Select(p => p.Substring(root.Length + 1)).ToList();
                // a/b/c, a/b, a and d/e make four; neither d nor Temp itself is included.
                Assert.Equal(4, found.Count);
                // Deepest first, so each folder's empty children come before it in the list.
                Assert.True(found.IndexOf("a/b/c") < found.IndexOf("a/b") && found.IndexOf("a/b") < found.IndexOf("a"));
                Assert.Contains("d/e", found);

                CleanTarget card = Folder(TargetKind.EmptyFolders, root);
                int failed;
                DiskCleaner.Clean(card, CancellationToken.None, out failed);
                // Clean sets the card's Count to the four folders it removed.
                Assert.Equal(4, card.Count);
                // Only d survives because of keep.txt, and its empty child e is gone.
                Assert.Equal(new[] { "d" }, Directory.GetDirectories(root).Select(Path.GetFileName));
                Assert.Empty(Directory.GetDirectories(Path.Combine(root, "d")));
            }
        }

        [Fact]
        public void List_IsCutPastTheEntryCap()
        {
            using (Tree tree = new Tree())
            {
                string dir = tree.Dir("Temp");
                // Made by the shell: under MONO_IOMAP each File.Create searches the whole folder.
                using (System.Diagnostics.Process p = System.Diagnostics.Process.Start("sh", "-c \"cd '" + dir + "' && seq 0 " + TargetLister.MaxEntries + " | xargs touch\""))
                    p.WaitForExit();
                // seq 0 MaxEntries creates MaxEntries + 1 files, one more than the cap.
                int count = 0;
                // List returns true for a listing cut short, and the callback has run exactly
                // MaxEntries times.
                Assert.True(TargetLister.List(Folder(TargetKind.DirectoryContents, dir), CancellationToken.None, e => count++));
                Assert.Equal(TargetLister.MaxEntries, count);
            }
        }

        [Fact]
        public void SelectAll_ChecksEveryAvailableCardThenUnchecksThem()
        {
            using (new Tree())
            using (MainForm form = new MainForm())
            {
                List<CleanTarget> targets = Ui.Get<List<CleanTarget>>(form, "_targets");
                // Card 2 is made unavailable but left checked, to see what the button does with
                // it.
                targets[2].Available = false;
                targets[2].Checked = true;
                RoundButton all = Ui.Get<RoundButton>(form, "_btnAll");
                all.PerformClick();
                // The first press checks every card, including the two that start unchecked.
                Assert.All(targets, t => Assert.True(t.Checked));
                all.PerformClick();
                // The second press unchecks only available cards; the unavailable one keeps its
                // check.
                Assert.Equal(new[] { targets[2] }, targets.Where(t => t.Checked));
            }
        }

        [Fact]
        public void Choose_UnavailableCardsABusyListAndReplacedCardsIgnoreClicks()
        {
            using (new Tree())
            using (MainForm form = new MainForm())
            {
                List<CleanTarget> targets = Ui.Get<List<CleanTarget>>(form, "_targets");
                RowList list = Ui.Get<RowList>(form, "_list");
                targets[0].Available = false;
                Ui.Mouse(list, "OnMouseMove", 30, 36);
                Ui.Mouse(list, "OnMouseDown", 30, 36);
                // Unavailable, so the press on the first checkbox leaves it checked.
                Assert.True(targets[0].Checked);

                // A busy list must ignore the checkbox press that follows.
                list.SetBusy(true);
                // The second card's checkbox, one 72 px row and a 10 px gap lower.
                Ui.Mouse(list, "OnMouseMove", 30, 118);
                Ui.Mouse(list, "OnMouseDown", 30, 118);
                Assert.True(targets[1].Checked);

                // The fifth card's checkbox is under the cursor when only two cards are left.
                list.SetBusy(false);
                // y 364 is 36 + 4 × 82, the fifth card's checkbox; the move happens while all
                // fourteen cards are still listed.
                Ui.Mouse(list, "OnMouseMove", 30, 364);
                list.SetItems(targets.Take(2).ToList());
                Ui.Mouse(list, "OnMouseDown", 30, 364);
                // After SetItems leaves two cards, nothing sits under the press, so the fifth card
                // keeps its check.
                Assert.True(targets[4].Checked);
            }
        }

        [Fact]
        public void Choose_APressInTheCardListTakesFocusSoMonoHandsItTheWheel()
        {
            using (new Tree())
            using (MainForm form = new MainForm())
            {
                form.Show();
                RowList list = Ui.Get<RowList>(form, "_list");
                // The gap between the first two cards.
                Ui.Mouse(list, "OnMouseDown", 30, 77);
                // y 77 lies between 72, the first card's bottom, and 82, the second's top, so a
                // press between cards still takes focus.
                Assert.True(list.Focused);
            }
        }

        [Fact]
        public void Scroll_ListsMadeTallEnoughForAllRowsAfterScrollingToTheEndShowTheFirstRowAgain()
        {
            using (Tree tree = new Tree())
            {
                for (int i = 1; i <= 20; i++) tree.File("UserTemp/f" + i + ".bin", i * 100);
                using (DetailForm detail = new DetailForm(Catalog.Create()[0]))
                {
                    detail.Show();
                    Ui.Pump(() => Ui.Loaded(detail));
                    EntryList entries = Ui.Get<EntryList>(detail, "_list");
                    // End scrolls the 20-row list to its bottom while the window is still its
                    // first size.
                    Ui.Call(entries, "OnKeyDown", new KeyEventArgs(Keys.End));
                    // 20 rows of 46 px fit below the header, footer and margins.
                    detail.ClientSize = new System.Drawing.Size(780, 1200);
                    EntryEventArgs opened = null;
                    entries.EntryActivated += (s, e) => opened = e;
                    // y 50 is the first row below the 30 px header; f20.bin at 2000 bytes is the
                    // largest file, so it leads the list once the scroll is back at the top.
                    Ui.Mouse(entries, "OnMouseDoubleClick", 100, 50, 2);
                    Assert.Equal("f20.bin", Path.GetFileName(opened.Path));
                }
                using (MainForm form = new MainForm())
                {
                    form.Show();
                    RowList cards = Ui.Get<RowList>(form, "_list");
                    // A delta of -2400 is twenty wheel notches down at 120 each, enough to reach
                    // the end of the list.
                    Ui.Call(cards, "OnMouseWheel", new MouseEventArgs(MouseButtons.None, 0, 30, 36, -120 * 20));
                    // 14 cards of 72 px with 10 px gaps fit.
                    form.ClientSize = new System.Drawing.Size(1020, 1400);
                    // Once every card fits, the scroll offset is back at 0.
                    Assert.Equal(0, Ui.Get<int>(cards, "_scroll"));
                }
            }
        }

        [Fact]
        public void Clean_WithNothingCheckedWarnsWithoutAsking()
        {
            using (new Tree())
            using (MainForm form = new MainForm())
            {
                // Every card is unchecked, including those checked at start.
                foreach (CleanTarget t in Ui.Get<List<CleanTarget>>(form, "_targets")) t.Checked = false;
                bool asked = false;
                using (Ui.WhenOpen<ConfirmDialog>(dlg => { asked = true; dlg.Close(); return true; }))
                    Ui.Get<RoundButton>(form, "_btnClean").PerformClick();
                // No confirmation is shown; the warning goes to the status line instead.
                Assert.False(asked);
                Assert.Equal("请先勾选需要清理的项目", Ui.Get<string>(form, "_status"));
                Assert.True(Ui.Get<bool>(form, "_statusWarn"));
            }
        }

        [Fact]
        public void Clean_ACautionCardTurnsTheConfirmationRedAndCancelStopsTheClean()
        {
            using (Tree tree = new Tree())
            using (MainForm form = new MainForm())
            {
                // The file lies under Local/Packages, where the test expects the caution card to
                // reach, so its survival shows the clean never ran.
                string file = tree.File(@"Local/Packages/App_1/LocalCache/state.bin", 100);
                form.Show();
                // Single asserts that the catalog has exactly one Danger card.
                Ui.Get<List<CleanTarget>>(form, "_targets").Single(t => t.Danger).Checked = true;
                ButtonStyle okStyle = ButtonStyle.Primary;
                string message = null;
                using (Ui.WhenOpen<ConfirmDialog>(dlg =>
                {
                    okStyle = ((RoundButton)dlg.AcceptButton).Style;
                    // The dialog's last Label is taken as its message text.
                    message = dlg.Controls.OfType<Label>().Last().Text;
                    ((RoundButton)dlg.CancelButton).PerformClick();
                    return true;
                }))
                    Ui.Get<RoundButton>(form, "_btnClean").PerformClick();
                Assert.Equal(ButtonStyle.Danger, okStyle);
                Assert.Contains("谨慎", message);
                // After Cancel the form is not busy, and no clean was started.
                Assert.False(Ui.Get<bool>(form, "_busy"));
                Assert.True(File.Exists(file));
            }
        }
    }
}
