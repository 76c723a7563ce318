/*
 * Writes a minidump of the running process to UnhandledDump.dmp in the current directory when the
 * handler is invoked. The handler's signature matches AppDomain.UnhandledException.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace Utilities
{
    internal static class CrashDump
    {
        [DllImport("dbghelp.dll")]
        public static extern bool MiniDumpWriteDump(IntPtr hProcess, int ProcessId, IntPtr hFile, int DumpType,
            IntPtr ExceptionParam, IntPtr UserStreamParam, IntPtr CallackParam);

        public static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            CreateMiniDump();
        }

        private static void CreateMiniDump()
        {
            using (var fs = new FileStream("UnhandledDump.dmp", FileMode.Create))
            {
                using (var p = Process.GetCurrentProcess())
                {
                    // Dump type 0 is the normal minidump. The call's result is ignored, and
                    // FileMode.Create overwrites any earlier file.
                    MiniDumpWriteDump(p.Handle, p.Id, fs.SafeFileHandle.DangerousGetHandle(), 0,
                        IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
                }
            }
        }
    }
}
