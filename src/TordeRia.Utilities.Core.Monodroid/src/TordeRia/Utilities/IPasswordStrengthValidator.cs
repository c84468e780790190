/*
 * Pairs a password strength check with a text describing the rules it applies.
 */
namespace TordeRia.Utilities
{
    public interface IPasswordStrengthValidator
    {
        bool IsStrongPassword(string password);

        string DescribeRules();
    }
}
