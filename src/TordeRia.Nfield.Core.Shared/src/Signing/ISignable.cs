/*
 * Lets a type supply a string form of itself, which the ISignable overloads of IDataSigner accept
 * for signing and verification.
 */
using System.Diagnostics.CodeAnalysis;

namespace TordeRia.Nfield.Signing
{
    [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Signable")]
    public interface ISignable
    {
        [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Signable")]
        string ToSignableData();
    }
}
