/*
 * Adds a sync type and a success flag to the survey id parameters for updating sync status.
 */
using System;
using TordeRia;
using TordeRia.Nfield;

namespace Nfield.Capi.Client.Core.CmdletParameters
{

  internal sealed class UpdateSyncStatusParameters : SurveyIdParameters
  {
    private SyncType _syncType;
    private bool _isSuccessful;

    #region Browsable properties

    public SyncType SyncType
    {
      get
      {
        EnsureInitialized();
        return _syncType;
      }
      set { _syncType = value; }
    }

    public bool IsSuccessful
    {
      get
      {
        EnsureInitialized();
        return _isSuccessful;
      }
      set { _isSuccessful = value; }
    }
    #endregion

    /// <summary>
    /// A null or empty SurveyId means the status covers the whole session, and the text is "Total
    /// session" instead of the survey id.
    /// </summary>
    public override string ToString()
    {
        if(String.IsNullOrEmpty(SurveyId)){
            return "Total session";
        }

      return base.ToString();
    }
  }
}
