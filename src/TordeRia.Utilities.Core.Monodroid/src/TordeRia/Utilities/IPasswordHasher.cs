/*
 * Declares salt generation, salted password hashing, and a check of a password plus salt against a
 * hash.
 */
namespace TordeRia.Utilities
{
    public interface IPasswordHasher
    {
        string GenerateSalt();
        string HashPassword(
            string password,
            string salt);

        bool CheckPassword(
            string password,
            string salt,
            string hash);
    }
}
