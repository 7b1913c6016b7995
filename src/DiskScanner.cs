/*
 * Measures how many bytes and items each target holds now, without changing anything. It branches
 * on Kind the same way DiskCleaner does, so the figures line up with what a clean would delete. A
 * ScanResult is marked unavailable when the shell cannot query the recycle bin, or when no folder
 * of a DirectoryContents target exists. The tree walkers can throw OperationCanceledException when
 * cancelled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace CleanC
{
    static class DiskScanner
    {
        /// <summary>Measure how much space and how many items a target occupies right now.</summary>
        public static ScanResult Measure(CleanTarget t, CancellationToken ct)
        {
            ScanResult r = new ScanResult();
            switch (t.Kind)
            {
                case TargetKind.RecycleBin:
                    long binSize, binItems;
                    if (RecycleBin.Query(out binSize, out binItems))
                    {
                        r.Size = binSize;
                        // The shell reports a 64-bit item count; values above int.MaxValue, such
                        // as 3,000,000,000, are clamped.
                        r.Count = (int)Math.Min(binItems, int.MaxValue);
                        r.Available = true;
                    }
                    else r.Available = false;
                    break;

                // Size stays 0 because empty directories hold no file bytes, and Available stays
                // true even when no folder exists.
                case TargetKind.EmptyFolders:
                    int emptyCount = 0;
                    foreach (string p in ExpandAll(t))
                    {
                        if (!Directory.Exists(p)) continue;
                        emptyCount += PathUtil.FindEmptyDirs(p, ct).Count;
                    }
                    r.Size = 0;
                    r.Count = emptyCount;
                    break;

                // Counts files under directory matches and single matched files alike; a file
                // whose length cannot be read is skipped entirely.
                case TargetKind.Files:
                    {
                        long size = 0;
                        int count = 0;
                        foreach (string p in ExpandAll(t))
                        {
                            if (ct.IsCancellationRequested) break;
                            if (Directory.Exists(p))
                                PathUtil.WalkFiles(p, (file, len) => { size += len; count++; }, ct);
                            else if (File.Exists(p))
                            {
                                try { size += new FileInfo(p).Length; count++; }
                                catch { }
                            }
                        }
                        r.Size = size;
                        r.Count = count;
                        break;
                    }

                default:
                    {
                        long size = 0;
                        int count = 0;
                        // Becomes true once any expanded folder exists; a target whose folders are
                        // all missing is reported unavailable.
                        bool anyPath = false;
                        foreach (string p in ExpandAll(t))
                        {
                            if (!Directory.Exists(p)) continue;
                            anyPath = true;
                            PathUtil.WalkFiles(p, (file, len) => { size += len; count++; }, ct);
                            // Checks after each folder, because WalkFiles can return early when
                            // cancelled without throwing.
                            if (ct.IsCancellationRequested) break;
                        }
                        r.Available = anyPath;
                        r.Size = size;
                        r.Count = count;
                        break;
                    }
            }
            return r;
        }

        /// <summary>
        /// A null Paths array, as on the recycle bin target, gives an empty list.
        /// </summary>
        static List<string> ExpandAll(CleanTarget t)
        {
            List<string> all = new List<string>();
            if (t.Paths == null) return all;
            foreach (string p in t.Paths) all.AddRange(PathUtil.Expand(p));
            return all;
        }
    }
}
