using System;
using System.Runtime.InteropServices;

namespace LiveAV
{
    /// <summary>
    /// Flags of MoveFileEx.
    /// </summary>
    [Flags]
    public enum MoveFileFlags
    {
        DelayUntilReboot = 4
    }

    /// <summary>
    /// Windows calls for deleting a file at the next restart and for restarting the machine.
    /// </summary>
    internal static class NativeMethods
    {
        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool MoveFileEx(string lpExistingFileName, string lpNewFileName, MoveFileFlags dwFlags);

        [DllImport("user32.dll", SetLastError = true)]
        internal static extern bool ExitWindowsEx(uint uFlags, uint dwReason);
    }
}
