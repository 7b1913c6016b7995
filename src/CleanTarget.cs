using System.Drawing;

namespace CleanC
{
    /// <summary>How a target's paths are measured, listed and cleaned.</summary>
    enum TargetKind
    {
        DirectoryContents,  // every file below the folders; the folders themselves stay
        Files,              // only the matched files
        RecycleBin,         // the shell's bin, no paths
        EmptyFolders        // empty subfolders below the folders
    }

    /// <summary>A cleanup category: one card on the page.</summary>
    sealed class CleanTarget
    {
        public string Title;
        public string Description;
        public string Glyph;
        public Color Accent;
        public TargetKind Kind;
        public string[] Paths;        // may contain environment variables and * wildcards
        public bool RequiresAdmin;
        /// <summary>
        /// Danger targets are also created with DefaultChecked false, so they are never
        /// preselected.
        /// </summary>
        public bool Danger;           // removing may cost app state, off by default
        public bool DefaultChecked = true;

        /// <summary>
        /// Runtime state, reset per session. The recycle bin clean reports the last measured Size
        /// as the bytes it freed.
        /// </summary>
        public bool Checked;
        public bool Available = true;
        public bool Scanned;
        public long Size;
        public int Count;
    }

    sealed class ScanResult
    {
        public long Size;
        public int Count;
        public bool Available = true;
    }
}
