using System;
using System.Security.Cryptography;

namespace TordeRia.Utilities
{
    public static class MD5Hasher
    {
        /// <summary>
        /// The MD5 hash of the bytes as lower-case hexadecimal.
        /// </summary>
        public static string CalculateMD5Hash(byte[] content)
        {
            Ensure.ArgumentNotNull(content, "content");
            using (var md5 = MD5.Create())
            {
                return Convert.ToHexString(md5.ComputeHash(content)).ToLowerInvariant();
            }
        }
    }
}
