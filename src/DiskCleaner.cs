/*
 * Deletes what a CleanTarget covers and returns the bytes freed, choosing a strategy by its Kind.
 * Paths come from PathUtil.Expand, and files come from PathUtil.WalkFiles, which does not follow
 * reparse points. Empty directories come from PathUtil.FindEmptyDirs, which lists children before
 * their parents. Errors on single files or folders are swallowed. The cleaner counts files that
 * fail to delete in `failed` and does not stop. Cancellation ends loops early, but the walkers can
 * also throw OperationCanceledException, and that exception leaves Clean.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace CleanC
{
    static class DiskCleaner
    {
        /// <summary>
        /// Remove a target's contents. The target directory itself is never deleted,
        /// only its children, so Windows keeps the folders it expects to find.
        /// </summary>
        public static long Clean(CleanTarget t, CancellationToken ct, out int failed)
        {
            failed = 0;
            switch (t.Kind)
            {
                case TargetKind.RecycleBin:
                    // Returns whatever t.Size holds, clamped at zero (-1 gives 0), because the
                    // shell call reports no byte count; a failed empty returns 0.
                    return RecycleBin.Empty() ? Math.Max(0, t.Size) : 0;

                // Frees no bytes by its own count; the number of removed directories goes to
                // t.Count, and failed stays 0.
                case TargetKind.EmptyFolders:
                    int removed = 0;
                    foreach (string p in Expand(t))
                    {
                        if (!Directory.Exists(p)) continue;
                        // The list runs children before parents (Temp\a\b before Temp\a), so
                        // deleting in order empties each parent before its turn comes.
                        List<string> dirs = PathUtil.FindEmptyDirs(p, ct);
                        for (int i = 0; i < dirs.Count; i++)
                        {
                            if (ct.IsCancellationRequested) break;
                            try
                            {
                                // Re-check immediately before deleting; the tree may have changed.
                                if (Directory.GetFileSystemEntries(dirs[i]).Length == 0)
                                {
                                    // The non-recursive delete throws if anything reappeared, and
                                    // the catch then skips that directory.
                                    Directory.Delete(dirs[i], false);
                                    removed++;
                                }
                            }
                            catch { }
                        }
                    }
                    t.Count = removed;
                    return 0;

                case TargetKind.Files:
                    {
                        long freed = 0;
                        int failCount = 0;
                        foreach (string p in Expand(t))
                        {
                            if (ct.IsCancellationRequested) break;
                            // An expanded path may be a whole directory, which is walked, or one
                            // matched file.
                            if (Directory.Exists(p))
                                PathUtil.WalkFiles(p, (file, len) => { if (DeleteFile(file, len, ref freed)) failCount++; }, ct);
                            else if (File.Exists(p))
                            {
                                long len = 0;
                                // The length is read before deleting so freed can count it; an
                                // unreadable length counts as 0.
                                try { len = new FileInfo(p).Length; } catch { }
                                if (DeleteFile(p, len, ref freed)) failCount++;
                            }
                        }
                        failed = failCount;
                        return freed;
                    }

                // DirectoryContents: deletes files below each folder, then the empty subfolders,
                // and never the folder itself.
                default:
                    {
                        long freed = 0;
                        int failCount = 0;
                        foreach (string p in Expand(t))
                        {
                            if (!Directory.Exists(p)) continue;
                            // Skips any expanded path that resolves to a drive root or a listed
                            // system or profile folder.
                            if (!IsSafeRoot(p)) continue;
                            PathUtil.WalkFiles(p, (file, len) => { if (DeleteFile(file, len, ref freed)) failCount++; }, ct);
                            // WalkFiles can return quietly when cancelled midway through a
                            // folder's file list; this check then stops before any folders are
                            // removed.
                            if (ct.IsCancellationRequested) break;
                            // Removes only descendants; FindEmptyDirs never includes the root it
                            // was given.
                            RemoveEmptySubdirs(p, ct);
                        }
                        failed = failCount;
                        return freed;
                    }
            }
        }

        /// <summary>
        /// Joins the expansions of each pattern; duplicates are removed within one pattern's
        /// result, not across patterns.
        /// </summary>
        static List<string> Expand(CleanTarget t)
        {
            List<string> all = new List<string>();
            if (t.Paths == null) return all;
            foreach (string p in t.Paths) all.AddRange(PathUtil.Expand(p));
            return all;
        }

        /// <summary>
        /// Returns true on failure, so callers count failures with it; freed grows only after a
        /// successful delete.
        /// </summary>
        static bool DeleteFile(string path, long len, ref long freed)
        {
            try
            {
                // Clears read-only and other attributes that can make the delete throw; if this
                // fails, the delete is still tried.
                File.SetAttributes(path, FileAttributes.Normal);
            }
            catch { }
            try
            {
                File.Delete(path);
                freed += len;
                return false;
            }
            catch
            {
                return true;
            }
        }

        static void RemoveEmptySubdirs(string root, CancellationToken ct)
        {
            List<string> dirs = PathUtil.FindEmptyDirs(root, ct);
            for (int i = 0; i < dirs.Count; i++)
            {
                try
                {
                    // Checks again right before the delete, because the walk that came before may
                    // have left files here.
                    if (Directory.GetFileSystemEntries(dirs[i]).Length == 0)
                        Directory.Delete(dirs[i], false);
                }
                catch { }
            }
        }

        /// <summary>Guard against the catalog accidentally pointing at a whole drive or profile root.</summary>
        static bool IsSafeRoot(string path)
        {
            // Normalizes before comparing, so "C:\Windows\" becomes "c:\windows".
            string full;
            try { full = Path.GetFullPath(path).TrimEnd('\\').ToLowerInvariant(); }
            catch { return false; }
            // A drive root such as "C:\" trims down to "c:" (2 characters) and is rejected.
            if (full.Length <= 2) return false;
            // Only exact matches are refused, so a subfolder such as c:\windows\temp passes.
            string[] forbidden =
            {
                @"c:\windows", @"c:\program files", @"c:\program files (x86)", @"c:\programdata",
                @"c:\users",
                Environment.GetFolderPath(Environment.SpecialFolder.UserProfile).TrimEnd('\\').ToLowerInvariant(),
                Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory).TrimEnd('\\').ToLowerInvariant(),
                Environment.GetFolderPath(Environment.SpecialFolder.Personal).TrimEnd('\\').ToLowerInvariant()
            };
            foreach (string f in forbidden)
            {
                // Skips special folders that resolved to nothing on this machine.
                if (string.IsNullOrEmpty(f)) continue;
                if (full == f) return false;
            }
            return true;
        }
    }
}
