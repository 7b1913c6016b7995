using System;
using System.Runtime.InteropServices;

namespace CleanC
{
    /// <summary>
    /// Thin wrapper over the shell recycle bin APIs. The bin is not a folder on disk,
    /// so it is sized and cleared through dedicated shell calls instead of file I/O.
    /// </summary>
    static class RecycleBin
    {
        /// <summary>
        /// Combined in Empty so clearing shows no confirmation, progress dialog or sound.
        /// </summary>
        const uint SHERB_NOCONFIRMATION = 0x00000001;
        const uint SHERB_NOPROGRESSUI = 0x00000002;
        const uint SHERB_NOSOUND = 0x00000004;

        /// <summary>
        /// The shell packs this struct tightly in 32-bit processes (20 bytes) and naturally in
        /// 64-bit ones (24 bytes). A pointer-sized cbSize with 4-byte packing gives both layouts.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 4)]
        struct SHQUERYRBINFO
        {
            public IntPtr cbSize;
            public long i64Size;
            public long i64NumItems;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        static extern int SHQueryRecycleBin(string pszRootPath, ref SHQUERYRBINFO pSHQueryRBInfo);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        static extern int SHEmptyRecycleBin(IntPtr hwnd, string pszRootPath, uint dwFlags);

        public static bool Query(out long size, out long items)
        {
            size = 0;
            items = 0;
            try
            {
                SHQUERYRBINFO info = new SHQUERYRBINFO();
                // The shell rejects the call unless cbSize equals the marshalled struct size.
                info.cbSize = new IntPtr(Marshal.SizeOf(typeof(SHQUERYRBINFO)));
                // Only the drive C bin is queried and emptied.
                int hr = SHQueryRecycleBin("C:\\", ref info);
                // Any non-zero HRESULT is failure, and the target is then shown as unavailable.
                if (hr != 0) return false;
                size = info.i64Size;
                items = info.i64NumItems;
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static bool Empty()
        {
            try
            {
                // IntPtr.Zero gives no owner window. Success is S_OK, zero.
                return SHEmptyRecycleBin(IntPtr.Zero, "C:\\", SHERB_NOCONFIRMATION | SHERB_NOPROGRESSUI | SHERB_NOSOUND) == 0;
            }
            catch
            {
                return false;
            }
        }
    }
}
