/*
 * Declares the signed-in user's domain, selection, credentials, template and key data, plus Reset,
 * BackUp and Restore for that state. QuitApplicationForReboot reads Password from it.
 */
namespace Nfield.Capi.Client.Core.ClientData
{
    public interface ICurrentUser
    {
        void Reset();
        void BackUp();
        void Restore();
        string DomainId { get; set; }
        string SurveyId { get; set; }
        string SamplingPointId { get; set; }
        string AddressId { get; set; }
        string DomainName { get; set; }
        string UserName { get; set; }
        string InterviewerId { get; set; }
        string Password { get; set; }
        string DefaultTemplateHash { get; set; }
        long DefaultTemplateSize { get; set; }
        string EncryptionKey { get; set; }
        /// <summary>
        /// The signing key is exposed as a byte array through a pair of get and set methods.
        /// </summary>
        byte[] GetSigningKey();
        void SetSigningKey(byte[] value);
        string SyncSessionId { get; set; }
        bool IsSupervisor { get; set; }
        NavigationUrl NavigationUrl { get; set; }
    }
}
