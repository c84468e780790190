/*
 * UnknownError is listed first, so it is the default value of this enum.
 */
namespace Nfield.Capi.Client.Core.Business.Models
{
    public enum SyncResultCode
    {
        UnknownError,
        OK,
        WrongCredentials,
        UnknownHost,
        ServerError,
        DomainInactive,
        SignVersionError,
        NotEnoughSpace,
        TimeOut,
        CertificateError
    }
}
