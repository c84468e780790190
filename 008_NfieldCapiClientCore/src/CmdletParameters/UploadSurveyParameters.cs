/*
 * Adds a sync type, passed through Ensure.ArgumentNotNull, to the survey id parameters for
 * uploading a survey.
 */
using TordeRia;
using TordeRia.Nfield;

namespace Nfield.Capi.Client.Core.CmdletParameters
{
  internal sealed class UploadSurveyParameters : SurveyIdParameters
  {
    private SyncType _syncType;

    #region Browsable properties

    public SyncType SyncType
    {
      get
      {
        EnsureInitialized();
        return _syncType;
      }
      set
      {
        Ensure.ArgumentNotNull(value, "SyncType");
        _syncType = value;
      }
    }
    #endregion
  }
}
