namespace NAudio.Utils
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Helper class to reduce the number of unsafe methods etc required
    /// </summary>
    public static class MarshalHelpers
    {
        /// <summary>
        /// helper function to simplify getting size of objects to be marshalled
        /// </summary>
        /// <typeparam name="T">the type we want to find the size of</typeparam>
        /// <returns>the unmanaged size of the type</returns>
        public static int SizeOf<T>()
        {
            // Returns the unmanaged size, which can differ from the managed size when fields
            // marshal differently, such as bool as four bytes.
            return Marshal.SizeOf(typeof(T));
        }

        /// <summary>
        /// helper function to simplify getting offset of a field
        /// </summary>
        /// <typeparam name="T">type we want to find the offset of</typeparam>
        /// <param name="fieldName">the field we want to find the offset for</param>
        /// <returns>offset into type</returns>
        public static System.IntPtr OffsetOf<T>(string fieldName)
        {
            // Throws ArgumentException when fieldName is not a field of T, so the name must match
            // exactly.
            return Marshal.OffsetOf(typeof(T), fieldName);
        }

        /// <summary>
        /// PtrToStructure helper
        /// </summary>
        public static T PtrToStructure<T>(IntPtr pointer)
        {
            // The pointer must reference memory laid out as T, because the marshaller reads it as
            // that type.
            return (T)Marshal.PtrToStructure(pointer, typeof(T));
        }
    }
}
