/*
 * It has the same names as SyncResultCode, but OK is value 0 here, so integer casts between the
 * two enums mismatch.
 */
namespace Nfield.Capi.Client.Core.Business.Models
{
    public enum SyncResultMessage
    {
        OK,
        WrongCredentials,
        UnknownHost,
        ServerError,
        DomainInactive,
        SignVersionError,
        NotEnoughSpace,
        TimeOut,
        CertificateError,
        UnknownError
    }
}
