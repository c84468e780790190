/*
 * Each value equals its AES key length in bits.
 */
namespace Nfield.Capi.Client.Core.Utilities
{
    public enum AesKeySize
    {
        KeySize128 = 128,
        KeySize192 = 192,
        KeySize256 = 256
    }
}
