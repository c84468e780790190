/*
 * Telemetry contract built on the App Center Crashes types. TrackCrash sends an exception with
 * string properties and optional ErrorAttachmentLog attachments. PushEventTrackInfo takes values
 * keyed by EventInfo, and the other Track calls report app start, UI usage, interview start and
 * sync results.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using Nfield.Capi.Client.Core.Business.Models;

namespace Nfield.Capi.Client.Core.Logging
{
    public interface IAppCenterEventTraker
    {
        void TrackCrash(Exception exception, IDictionary<string, string> properties, params ErrorAttachmentLog[] attachments);
        void TrackEvent(string name, IDictionary<string, string> properties);
        Task SetAllEnabledAsync(bool enabled);
        void PushEventTrackInfo(EventInfo key, object value);
        void TrackStartApp();
        void TrackUIUsage(UiUsage uiUsage, params string[] toAddToPropertyValue);
        void TrackStartInterview();
        void TrackSyncEvent(SyncParameters syncParameters, SyncResult syncResult);
    }
}
