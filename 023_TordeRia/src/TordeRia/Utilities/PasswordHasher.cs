using System;
using System.Security.Cryptography;
using TordeRia.DependencyInjection;

namespace TordeRia.Utilities
{
    /// <summary>
    /// PBKDF2 (SHA-256) over a random 16-byte salt; salt and hash are base64 strings.
    /// </summary>
    [Binding(typeof(IPasswordHasher))]
    public class PasswordHasher : IPasswordHasher
    {
        private const int Iterations = 10000;
        private const int HashSize = 32;

        public string GenerateSalt()
        {
            return Convert.ToBase64String(RandomNumberGenerator.GetBytes(16));
        }

        public string HashPassword(string password, string salt)
        {
            Ensure.ArgumentNotNull(password, "password");
            Ensure.ArgumentNotNull(salt, "salt");
            return Convert.ToBase64String(Rfc2898DeriveBytes.Pbkdf2(password, Convert.FromBase64String(salt), Iterations, HashAlgorithmName.SHA256, HashSize));
        }

        public bool CheckPassword(string password, string salt, string hash)
        {
            return hash != null && CryptographicOperations.FixedTimeEquals(
                Convert.FromBase64String(HashPassword(password, salt)), Convert.FromBase64String(hash));
        }
    }
}
