/*
 * Turns stored text and integer values back into sync enums, falling back to Full and UnknownError
 * when a value is not recognised.
 */
using System;
using TordeRia.Nfield.Capi.Interviewing.Service.Client;
using Nfield.Capi.Client.Core.Business.Models;

namespace Nfield.Capi.Client.Core.Extensions
{
    public static class SyncHistoryExtensions
    {
        public static SyncType AsSyncType(this string syncType)
        {
            SyncType result;
            return Enum.TryParse(syncType, out result) ? result : SyncType.Full;
        }

        public static SyncResultCode AsSyncResultCode(this int syncResult)
        {
            // IsDefined is needed because a plain cast would accept any integer, including one
            // with no named enum value.
            return Enum.IsDefined(typeof(SyncResultCode), syncResult) ? (SyncResultCode)syncResult : SyncResultCode.UnknownError;
        }
    }
}
