/*
 * Builds the fixed set of cleanup categories the program offers, each a CleanTarget that carries
 * its card text, accent color, how its paths are treated, and whether it needs elevation or is
 * risky. The paths hold environment variables and '*' segments that are only resolved later, when
 * the scanner, cleaner or lister expands them, so building the list reads nothing from disk.
 * Create builds a new list and new targets on every call and sets each target's Checked from its
 * DefaultChecked, so each caller gets its own state to change while scanning and cleaning.
 */
using System.Collections.Generic;
using System.Drawing;

namespace CleanC
{
    /// <summary>
    /// Has no state of its own; every entry is built inside Create.
    /// </summary>
    static class Catalog
    {
        /// <summary>
        /// Accent colors shared by several cards, so two entries can have the same color; for
        /// example, Amber marks both the thumbnail cache and the error reports.
        /// </summary>
        static readonly Color Green = Color.FromArgb(16, 185, 129);
        static readonly Color Blue = Color.FromArgb(59, 130, 246);
        static readonly Color Violet = Color.FromArgb(139, 92, 246);
        static readonly Color Amber = Color.FromArgb(245, 158, 11);
        static readonly Color Pink = Color.FromArgb(236, 72, 153);
        static readonly Color Cyan = Color.FromArgb(6, 182, 212);
        static readonly Color Red = Color.FromArgb(239, 68, 68);
        static readonly Color Slate = Color.FromArgb(100, 116, 139);

        /// <summary>
        /// Entry order here is the order of the returned list.
        /// </summary>
        public static List<CleanTarget> Create()
        {
            List<CleanTarget> list = new List<CleanTarget>();

            // DirectoryContents: the cleaner deletes every file below %TEMP% and then its empty
            // subfolders, but leaves %TEMP% itself in place.
            list.Add(new CleanTarget
            {
                Title = "用户临时文件",
                Description = "程序运行过程中产生的临时文件，可安全删除",
                Glyph = "临",
                Accent = Green,
                Kind = TargetKind.DirectoryContents,
                Paths = new[] { @"%TEMP%" }
            });

            // RequiresAdmin is only stored on the target here; nothing in this method checks
            // elevation.
            list.Add(new CleanTarget
            {
                Title = "系统临时文件",
                Description = "Windows 与安装程序共用的临时目录",
                Glyph = "系",
                Accent = Blue,
                Kind = TargetKind.DirectoryContents,
                Paths = new[] { @"%SystemRoot%\Temp" },
                RequiresAdmin = true
            });

            list.Add(new CleanTarget
            {
                Title = "Windows 更新缓存",
                Description = "系统更新下载完成后残留的安装包与日志",
                Glyph = "更",
                Accent = Violet,
                Kind = TargetKind.DirectoryContents,
                Paths = new[] { @"%SystemRoot%\SoftwareDistribution\Download" },
                RequiresAdmin = true
            });

            // Has no Paths, and every Expand helper returns an empty list when Paths is null; the
            // shell recycle bin calls size and empty this target instead.
            list.Add(new CleanTarget
            {
                Title = "回收站",
                Description = "已删除但尚未彻底从磁盘移除的文件",
                Glyph = "回",
                Accent = Slate,
                Kind = TargetKind.RecycleBin
            });

            // A whole '*' segment matches each profile folder, so profiles "Default" and "Profile
            // 1" give two Cache paths each. Expansion keeps only paths that exist, so a browser
            // that is not installed adds nothing.
            list.Add(new CleanTarget
            {
                Title = "浏览器缓存",
                Description = "Edge / Chrome 的网页、脚本与 GPU 缓存",
                Glyph = "浏",
                Accent = Cyan,
                Kind = TargetKind.DirectoryContents,
                Paths = new[]
                {
                    @"%LOCALAPPDATA%\Microsoft\Edge\User Data\*\Cache",
                    @"%LOCALAPPDATA%\Microsoft\Edge\User Data\*\Code Cache",
                    @"%LOCALAPPDATA%\Microsoft\Edge\User Data\*\GPUCache",
                    @"%LOCALAPPDATA%\Microsoft\Edge\User Data\*\DawnGraphiteCache",
                    @"%LOCALAPPDATA%\Microsoft\Edge\User Data\*\DawnWebGPUCache",
                    @"%LOCALAPPDATA%\Google\Chrome\User Data\*\Cache",
                    @"%LOCALAPPDATA%\Google\Chrome\User Data\*\Code Cache",
                    @"%LOCALAPPDATA%\Google\Chrome\User Data\*\GPUCache",
                    @"%LOCALAPPDATA%\Google\Chrome\User Data\*\DawnGraphiteCache",
                    @"%LOCALAPPDATA%\Google\Chrome\User Data\*\DawnWebGPUCache"
                }
            });

            // Files kind with a wildcard inside the last segment: that segment becomes a search
            // pattern, so each matching .db file becomes its own path. IconCache.db has no '*' and
            // is kept only if it exists.
            list.Add(new CleanTarget
            {
                Title = "缩略图与图标缓存",
                Description = "资源管理器的缩略图数据库，删除后会自动重建",
                Glyph = "缩",
                Accent = Amber,
                Kind = TargetKind.Files,
                Paths = new[]
                {
                    @"%LOCALAPPDATA%\Microsoft\Windows\Explorer\thumbcache_*.db",
                    @"%LOCALAPPDATA%\Microsoft\Windows\Explorer\iconcache_*.db",
                    @"%LOCALAPPDATA%\IconCache.db"
                }
            });

            // User and system dump folders share one target, so the single RequiresAdmin flag
            // covers all three.
            list.Add(new CleanTarget
            {
                Title = "崩溃与内存转储",
                Description = "程序崩溃时生成的 dump 文件，通常体积很大",
                Glyph = "崩",
                Accent = Red,
                Kind = TargetKind.DirectoryContents,
                Paths = new[]
                {
                    @"%LOCALAPPDATA%\CrashDumps",
                    @"%SystemRoot%\Minidump",
                    @"%SystemRoot%\LiveKernelReports"
                },
                RequiresAdmin = true
            });

            // Lists the WER folders under both the user profile and ProgramData; any of them that
            // does not exist drops out during expansion.
            list.Add(new CleanTarget
            {
                Title = "Windows 错误报告",
                Description = "WER 收集的故障报告队列与归档",
                Glyph = "错",
                Accent = Amber,
                Kind = TargetKind.DirectoryContents,
                Paths = new[]
                {
                    @"%LOCALAPPDATA%\Microsoft\Windows\WER\ReportQueue",
                    @"%LOCALAPPDATA%\Microsoft\Windows\WER\ReportArchive",
                    @"%ProgramData%\Microsoft\Windows\WER\ReportQueue",
                    @"%ProgramData%\Microsoft\Windows\WER\ReportArchive"
                }
            });

            list.Add(new CleanTarget
            {
                Title = "Internet 临时文件",
                Description = "系统组件联网时留下的页面与资源缓存",
                Glyph = "网",
                Accent = Blue,
                Kind = TargetKind.DirectoryContents,
                Paths = new[] { @"%LOCALAPPDATA%\Microsoft\Windows\INetCache" }
            });

            // A single fixed path with no wildcard, so expansion yields at most one folder.
            list.Add(new CleanTarget
            {
                Title = "传递优化缓存",
                Description = "更新分发使用的点对点缓存文件",
                Glyph = "传",
                Accent = Violet,
                Kind = TargetKind.DirectoryContents,
                Paths = new[] { @"%SystemRoot%\ServiceProfiles\NetworkService\AppData\Local\Microsoft\Windows\DeliveryOptimization\Cache" },
                RequiresAdmin = true
            });

            // Files kind: only the *.pf files that match are deleted, and the Prefetch folder and
            // any other files in it are left alone.
            list.Add(new CleanTarget
            {
                Title = "预读取文件",
                Description = "用于加速启动的预读数据，删除后会自动重建",
                Glyph = "预",
                Accent = Cyan,
                Kind = TargetKind.Files,
                Paths = new[] { @"%SystemRoot%\Prefetch\*.pf" },
                RequiresAdmin = true
            });

            // DefaultChecked false, so the loop at the end of Create leaves this card unchecked.
            list.Add(new CleanTarget
            {
                Title = "字体缓存",
                Description = "字体渲染缓存，占用异常大时可清理",
                Glyph = "字",
                Accent = Green,
                Kind = TargetKind.DirectoryContents,
                Paths = new[] { @"%SystemRoot%\ServiceProfiles\LocalService\AppData\Local\FontCache" },
                RequiresAdmin = true,
                DefaultChecked = false
            });

            // Marked Danger and unchecked by default; the '*' segment covers the LocalCache folder
            // of every package that has one.
            list.Add(new CleanTarget
            {
                Title = "商店应用缓存",
                Description = "UWP 应用的 LocalCache，清理后首次启动会变慢",
                Glyph = "应",
                Accent = Pink,
                Kind = TargetKind.DirectoryContents,
                Paths = new[] { @"%LOCALAPPDATA%\Packages\*\LocalCache" },
                Danger = true,
                DefaultChecked = false
            });

            // EmptyFolders measures and removes only directories that hold nothing, so it reports
            // a count but no bytes.
            list.Add(new CleanTarget
            {
                Title = "空文件夹",
                Description = "临时目录里已经不含任何文件的空目录",
                Glyph = "空",
                Accent = Slate,
                Kind = TargetKind.EmptyFolders,
                Paths = new[] { @"%TEMP%", @"%SystemRoot%\Temp" },
                RequiresAdmin = true
            });

            // Checked has no initializer on CleanTarget and so starts false; without this loop
            // every card, including the default-on ones, would start unchecked.
            foreach (CleanTarget t in list) t.Checked = t.DefaultChecked;
            return list;
        }
    }
}
