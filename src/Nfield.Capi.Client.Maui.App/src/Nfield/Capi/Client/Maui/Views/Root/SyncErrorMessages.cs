/*
 * Maps each sync result code to a localized error message, in one static read-only lookup that the
 * sync views can use to show a failure reason.
 */
using System.Collections.Generic;
using Nfield.Capi.Client.Core.Business.Models;
using Nfield.Capi.Client.Maui.App.Resources;

namespace Nfield.Capi.Client.Maui.Views.Root
{
    public static class SyncErrorMessages
    {
        /// <summary>
        /// Nine codes are mapped, and any code not listed has no entry, so the indexer throws
        /// KeyNotFoundException for it. The strings are read once, when the static field is first
        /// initialized, so they keep the resource text for the culture in effect at that moment.
        /// </summary>
        public static readonly IReadOnlyDictionary<SyncResultCode, string> Dictionary =
            new Dictionary<SyncResultCode, string>
            {
                { SyncResultCode.UnknownError, StringResources.root_syncing_error_unknown_error },
                { SyncResultCode.UnknownHost, StringResources.root_syncing_error_unknown_host },
                { SyncResultCode.WrongCredentials, StringResources.root_syncing_error_wrong_credentials },
                { SyncResultCode.TimeOut, StringResources.root_syncing_error_time_out },
                { SyncResultCode.SignVersionError, StringResources.root_syncing_error_sign_version_error },
                { SyncResultCode.ServerError, StringResources.root_syncing_error_server_error },
                { SyncResultCode.NotEnoughSpace, StringResources.root_syncing_error_not_enough_space },
                { SyncResultCode.DomainInactive, StringResources.root_syncing_error_domain_inactive },
                { SyncResultCode.CertificateError, StringResources.root_syncing_error_sign_certificate_error }
            };
    }
}
