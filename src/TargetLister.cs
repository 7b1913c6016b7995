/*
 * Passes, one at a time, the entries that cleaning a target would touch, so the caller can show
 * them. It expands paths and walks trees with the same PathUtil calls as the scanner and cleaner.
 * Output stops at MaxEntries, and the return value tells whether the list was cut short. The
 * recycle bin yields nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace CleanC
{
    /// <summary>
    /// One listed item: a file with its length, or an empty folder with IsDirectory set and Size 0.
    /// </summary>
    sealed class CleanEntry
    {
        public string Path;
        public long Size;
        public bool IsDirectory;
    }

    static class TargetLister
    {
        /// <summary>
        /// Cap on emitted entries across all paths of one target.
        /// </summary>
        public const int MaxEntries = 100000;

        /// <summary>
        /// Stream the cleanable entries of a target to <paramref name="onEntry"/>.
        /// Returns <c>true</c> when the entry cap was reached and the listing is truncated.
        /// The recycle bin is intentionally absent: it is a shell object, not files.
        /// </summary>
        public static bool List(CleanTarget t, CancellationToken ct, Action<CleanEntry> onEntry)
        {
            int count = 0;
            bool truncated = false;

            switch (t.Kind)
            {
                case TargetKind.RecycleBin:
                    return false;

                case TargetKind.EmptyFolders:
                    foreach (string path in Expand(t))
                    {
                        // truncated is still false here, so a cancelled listing reports as not cut
                        // short.
                        if (ct.IsCancellationRequested) return truncated;
                        if (!Directory.Exists(path)) continue;
                        List<string> dirs = PathUtil.FindEmptyDirs(path, ct);
                        foreach (string d in dirs)
                        {
                            ct.ThrowIfCancellationRequested();
                            // With 100000 already sent, the next folder makes the method return
                            // true without sending it.
                            if (count >= MaxEntries) return true;
                            count++;
                            CleanEntry entry = new CleanEntry();
                            entry.Path = d;
                            entry.IsDirectory = true;
                            onEntry(entry);
                        }
                    }
                    return truncated;

                // Handles DirectoryContents and Files alike: folders are walked and single matched
                // files are sent directly.
                default:
                    foreach (string path in Expand(t))
                    {
                        if (ct.IsCancellationRequested) break;

                        if (Directory.Exists(path))
                        {
                            // The callback cannot stop the walk, so after the cap the remaining
                            // files are still visited but dropped.
                            PathUtil.WalkFiles(path, (file, len) =>
                            {
                                if (ct.IsCancellationRequested) return;
                                if (count >= MaxEntries) { truncated = true; return; }
                                count++;
                                CleanEntry entry = new CleanEntry();
                                entry.Path = file;
                                entry.Size = len;
                                onEntry(entry);
                            }, ct);
                        }
                        else if (File.Exists(path))
                        {
                            if (count >= MaxEntries) { truncated = true; break; }
                            long len = 0;
                            try { len = new FileInfo(path).Length; } catch { }
                            count++;
                            CleanEntry entry = new CleanEntry();
                            entry.Path = path;
                            entry.Size = len;
                            onEntry(entry);
                        }
                        // Stops at the next path once the cap has been hit inside a walk.
                        if (truncated) break;
                    }
                    return truncated;
            }
        }

        static List<string> Expand(CleanTarget t)
        {
            List<string> all = new List<string>();
            if (t.Paths == null) return all;
            foreach (string p in t.Paths) all.AddRange(PathUtil.Expand(p));
            return all;
        }
    }
}
