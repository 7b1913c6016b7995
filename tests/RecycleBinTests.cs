using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace CleanC.Tests
{
    public class RecycleBinTests
    {
        [Fact]
        public void RecycleBin_IsMeasuredAndEmptiedThroughItsCard()
        {
            using (Tree tree = new Tree())
            {
                // XDG_DATA_HOME points at share/, so this is the trash the shell32 stand-in reads.
                tree.File("share/Trash/files/one.txt", 1000);
                tree.File("share/Trash/files/folder/x", 200);
                tree.File("share/Trash/files/folder/y", 300);
                tree.File("share/Trash/info/one.txt.trashinfo", 10);
                tree.File("share/Trash/info/folder.trashinfo", 10);
                CleanTarget bin = Catalog.Create().Single(t => t.Kind == TargetKind.RecycleBin);

                ScanResult r = DiskScanner.Measure(bin, CancellationToken.None);
                Assert.True(r.Available);
                Assert.Equal(1500, r.Size);
                Assert.Equal(2, r.Count);

                // MainForm copies the scan into the card before a clean, which reports it as freed.
                bin.Size = r.Size;
                int failed;
                Assert.Equal(1500, DiskCleaner.Clean(bin, CancellationToken.None, out failed));
                Assert.Empty(Directory.GetFileSystemEntries(tree.Dir("share/Trash/files")));
                Assert.Empty(Directory.GetFileSystemEntries(tree.Dir("share/Trash/info")));
            }
        }
    }
}
