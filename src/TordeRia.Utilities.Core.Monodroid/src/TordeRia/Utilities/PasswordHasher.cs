namespace TordeRia.Utilities
{
    using System;
    using System.Security.Cryptography;
    using System.Text;

    using TordeRia.DependencyInjection;

    /// <summary>
    /// Salted PBKDF2 (SHA-256) hashes of the passwords the device keeps for signing in without the
    /// server; salt and hash are Base64 text.
    /// </summary>
    [Binding(typeof(IPasswordHasher), Behavior = BindingBehavior.Singleton)]
    public class PasswordHasher : IPasswordHasher
    {
        private const int SaltSizeInBytes = 16;
        private const int HashSizeInBytes = 32;
        /// <summary>
        /// Changing these sizes, the count or the UTF-8 encoding makes earlier stored hashes fail
        /// CheckPassword.
        /// </summary>
        private const int IterationCount = 10000;

        public string GenerateSalt()
        {
            return Convert.ToBase64String(RandomNumberGenerator.GetBytes(SaltSizeInBytes));
        }

        public string HashPassword(string password, string salt)
        {
            Ensure.ArgumentNotNull(password, "password");
            // The salt must be Base64 text; other text makes FromBase64String throw
            // FormatException.
            Ensure.ArgumentNotNullOrEmptyString(salt, "salt");

            var hash = Rfc2898DeriveBytes.Pbkdf2(
                Encoding.UTF8.GetBytes(password), Convert.FromBase64String(salt), IterationCount, HashAlgorithmName.SHA256, HashSizeInBytes);
            return Convert.ToBase64String(hash);
        }

        public bool CheckPassword(string password, string salt, string hash)
        {
            // Missing values give false instead of throwing, so bad stored data reads as a wrong
            // password.
            if (password == null || string.IsNullOrEmpty(salt) || string.IsNullOrEmpty(hash))
            {
                return false;
            }

            // Fixed-time comparison of the two Base64 texts; unequal lengths give false.
            return CryptographicOperations.FixedTimeEquals(
                Encoding.ASCII.GetBytes(HashPassword(password, salt)), Encoding.ASCII.GetBytes(hash));
        }
    }
}
