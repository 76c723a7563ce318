using System;
using System.Security.Cryptography;
using System.Text;

namespace LicenseFunctions
{
    /// <summary>Identifiers of this machine, as hex groups without spaces.</summary>
    public static class FingerPrint
    {
        /// <summary>Machine, processor count and operating system: the id of trial and offline licences.</summary>
        public static string Value()
        {
            return Hash(Environment.MachineName + "|" + Environment.ProcessorCount + "|" + Environment.OSVersion.VersionString);
        }

        /// <summary>Machine and processor count: the id a licence key is bound to.</summary>
        public static string ValueLicense()
        {
            return Hash(Environment.MachineName + "|" + Environment.ProcessorCount);
        }

        private static string Hash(string s)
        {
            using (var sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(s));
                var id = new StringBuilder();
                for (int i = 0; i < 16; i += 2)
                {
                    if (i > 0)
                    {
                        id.Append('-');
                    }
                    id.Append(hash[i].ToString("X2")).Append(hash[i + 1].ToString("X2"));
                }
                return id.ToString();
            }
        }
    }
}
