/*
 * Maps each listed sync failure code to the localized message text from the app's string
 * resources.
 */
namespace Obdetec.Capi.Client.Forms.Views.Root
{
    using System.Collections.Generic;
    using Obdetec.Capi.Client.Core.Business.Models;
    using Obdetec.Capi.Client.Forms.Resources;

    /// <summary>
    /// Holds only a static lookup table, so callers read it directly rather than creating an
    /// instance.
    /// </summary>
    public static class SyncErrorMessages
    {
        /// <summary>
        /// Filled once when the type initializes, with nine entries. Codes not listed here, such as
        /// a success result if one exists, have no entry, so the indexer throws
        /// KeyNotFoundException for them; TryGetValue avoids that.
        /// </summary>
        public static readonly IReadOnlyDictionary<SyncResultCode, string> Dictionary =
            new Dictionary<SyncResultCode, string>()
            {
                { SyncResultCode.UnknownError, StringResources.root_syncing_error_unknown_error },
                { SyncResultCode.UnknownHost, StringResources.root_syncing_error_unknown_host },
                { SyncResultCode.Forbidden, StringResources.root_syncing_error_wrong_credentials },
                { SyncResultCode.Timeout, StringResources.root_syncing_error_time_out },
                { SyncResultCode.SignatureVersionIsObsolete, StringResources.root_syncing_error_sign_version_error },
                { SyncResultCode.ServerError, StringResources.root_syncing_error_server_error },
                { SyncResultCode.FileUploadInsufficientStorage, StringResources.root_syncing_error_not_enough_space },
                { SyncResultCode.DomainInactive, StringResources.root_syncing_error_domain_inactive },
                { SyncResultCode.SSLCertificateError, StringResources.root_syncing_error_sign_certificate_error },
            };
    }
}
