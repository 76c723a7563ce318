namespace NAudio.Utils
{
    using System;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// Chunk Identifier helpers
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public class ChunkIdentifier
    {
        /// <summary>
        /// Converts a RIFF string into an Int32 that can be compared with a
        /// a chunk identifier read from file.
        /// </summary>
        /// <param name="s">string to convert</param>
        /// <returns>Integer suitable for comparison with a riff header</returns>
        public static int ChunkIdentifierToInt32(string s)
        {
            // Length counts UTF-16 characters, but a non-ASCII character encodes to several UTF-8
            // bytes, hence the second check below.
            if (s.Length != 4)
                throw new ArgumentException("Must be a four character string");
            byte[] bytes = Encoding.UTF8.GetBytes(s);
            if (bytes.Length != 4)
                throw new ArgumentException("Must encode to exactly four bytes");
            // BitConverter uses machine byte order, so on little-endian systems the first
            // character becomes the low byte.
            return BitConverter.ToInt32(bytes, 0);
        }
    }
}
