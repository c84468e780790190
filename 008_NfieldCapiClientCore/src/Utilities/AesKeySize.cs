/*
 * AES key sizes as bit counts 128, 192 and 256; default(AesKeySize) is 0, which matches no member.
 */
using System.Diagnostics.CodeAnalysis;

namespace Nfield.Capi.Client.Core.Utilities
{
    [SuppressMessage("Microsoft.Design", "CA1008:EnumsShouldHaveZeroValue", Justification = "Zero value is not a valid option.")]
    public enum AesKeySize
    {
        KeySize128 = 128,
        KeySize192 = 192,
        KeySize256 = 256,
    }
}
