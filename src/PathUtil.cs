/*
 * Turns catalog patterns into existing paths and walks directory trees for the scanner, cleaner
 * and lister. Expand replaces environment variables and then resolves '*' segments one at a time
 * by recursion; only paths that exist at that moment are kept. WalkFiles goes through a tree
 * without recursion, using a stack, and FindEmptyDirs recurses to list empty folders
 * children-first; neither follows reparse points. Folders that cannot be read are skipped in
 * silence.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace CleanC
{
    static class PathUtil
    {
        /// <summary>
        /// Expand environment variables and resolve '*' wildcard segments into concrete paths.
        /// '*' is only allowed as a whole segment, which is all the catalog needs.
        /// </summary>
        public static List<string> Expand(string pattern)
        {
            List<string> result = new List<string>();
            try
            {
                // Unknown variables stay as literal text, so such a path does not exist and gives
                // no results.
                ExpandInto(Environment.ExpandEnvironmentVariables(pattern), result);
            }
            catch { }
            return result;
        }

        static void ExpandInto(string path, List<string> result)
        {
            if (string.IsNullOrEmpty(path)) return;
            int star = path.IndexOf('*');
            // With no wildcard left, the path is kept only if it exists and is not already in this
            // result.
            if (star < 0)
            {
                try
                {
                    if (Directory.Exists(path) || File.Exists(path))
                        if (!result.Contains(path)) result.Add(path);
                }
                catch { }
                return;
            }
            // For "C:\U\*\Cache": parent is "C:\U", segment is "*" and tail is "\Cache".
            int sep = path.LastIndexOf('\\', star);
            // A pattern with no backslash before its first '*' gives nothing.
            if (sep < 0) return;
            string parent = path.Substring(0, sep);
            int next = path.IndexOf('\\', star);
            string segment = next < 0 ? path.Substring(sep + 1) : path.Substring(sep + 1, next - sep - 1);
            string tail = next < 0 ? string.Empty : path.Substring(next);

            List<string> bases = new List<string>();
            // The parent lies before the first '*', so it has no wildcard; bases ends up holding
            // just the parent, or nothing if the parent does not exist.
            ExpandInto(parent, bases);
            foreach (string b in bases)
            {
                string[] entries;
                // The segment is used as a search pattern that matches files and folders, such as
                // "thumbcache_*.db".
                try { entries = Directory.GetFileSystemEntries(b, segment); }
                catch { continue; }
                // Any further '*' in the tail is resolved by the same recursion, and each
                // candidate is kept only if it exists.
                foreach (string e in entries) ExpandInto(e + tail, result);
            }
        }

        public static bool IsReparsePoint(FileSystemInfo info)
        {
            try { return (info.Attributes & FileAttributes.ReparsePoint) != 0; }
            catch { return true; }
        }

        /// <summary>
        /// Walk a directory tree without descending into reparse points, invoking
        /// <paramref name="onFile"/> for every regular file with its length.
        /// </summary>
        public static void WalkFiles(string root, Action<string, long> onFile, CancellationToken ct)
        {
            // A stack instead of recursion keeps deep trees from growing the call stack.
            Stack<string> pending = new Stack<string>();
            pending.Push(root);
            while (pending.Count > 0)
            {
                // Cancellation throws here, between folders, but inside one folder's file list the
                // walk just returns.
                ct.ThrowIfCancellationRequested();
                string dir = pending.Pop();
                DirectoryInfo di = null;
                try { di = new DirectoryInfo(dir); }
                catch { continue; }

                FileInfo[] files = null;
                // If the file list can't be read, the subfolders are still tried.
                try { files = di.GetFiles(); }
                catch { }
                if (files != null)
                {
                    foreach (FileInfo f in files)
                    {
                        if (ct.IsCancellationRequested) return;
                        long len = 0;
                        // An unreadable length is reported as 0 but the file is still passed on.
                        try { len = f.Length; } catch { }
                        onFile(f.FullName, len);
                    }
                }

                DirectoryInfo[] subs = null;
                try { subs = di.GetDirectories(); }
                catch { }
                if (subs != null)
                {
                    foreach (DirectoryInfo s in subs)
                    {
                        try
                        {
                            // Junctions and symbolic links are not followed, so the walk stays
                            // inside the tree; a child whose attributes cannot be read is skipped
                            // too.
                            if ((s.Attributes & FileAttributes.ReparsePoint) != 0) continue;
                        }
                        catch { continue; }
                        pending.Push(s.FullName);
                    }
                }
            }
        }

        /// <summary>Every empty directory under root, deepest first, safe to delete in order.</summary>
        public static List<string> FindEmptyDirs(string root, CancellationToken ct)
        {
            List<string> empty = new List<string>();
            CollectEmpty(root, empty, ct);
            return empty;
        }

        /// <summary>
        /// Returns whether dir is empty. Each empty child is added after its own empty descendants:
        /// for a\b both empty, b is added inside the call for a, then a is added by its caller.
        /// </summary>
        static bool CollectEmpty(string dir, List<string> empty, CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();
            bool isEmpty = true;

            string[] subs = null;
            // A folder that cannot be read counts as not empty, so neither it nor its parents are
            // listed.
            try { subs = Directory.GetDirectories(dir); }
            catch { return false; }

            foreach (string s in subs)
            {
                bool reparse;
                try { reparse = (File.GetAttributes(s) & FileAttributes.ReparsePoint) != 0; }
                catch { reparse = true; }
                // A reparse child is not entered and keeps its parent from counting as empty.
                if (reparse) { isEmpty = false; continue; }

                if (CollectEmpty(s, empty, ct)) empty.Add(s);
                else isEmpty = false;
            }

            string[] files = null;
            try { files = Directory.GetFiles(dir); }
            catch { return false; }
            // Any file makes this folder non-empty, even if all its subfolders were empty.
            if (files != null && files.Length > 0) isEmpty = false;
            return isEmpty;
        }
    }
}
