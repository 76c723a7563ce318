/*
 * Declares kernel32 imports for loading a native library, looking up an exported function's
 * address by name, and releasing the library handle.
 */
namespace NAudio.Utils
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The handle LoadLibrary returns is the hModule that GetProcAddress and FreeLibrary take, so
    /// addresses found through it are valid only until FreeLibrary releases that handle.
    /// </summary>
    class NativeMethods
    {

        /// <summary>
        /// Load Library
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern IntPtr LoadLibrary(string dllToLoad);

        /// <summary>
        /// Get ProcAddress
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern IntPtr GetProcAddress(IntPtr hModule, string procedureName);

        /// <summary>
        /// Free library
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern bool FreeLibrary(IntPtr hModule);
    }
}
