/*
 * Holds a survey id, a success flag and a sync type, filled by the base class's Initialize. The
 * survey id may be null, and every getter throws until Initialize has run.
 */
using TordeRia;
using TordeRia.Nfield;

namespace Nfield.Capi.Client.Core.CmdletParameters;

internal sealed class SaveSyncHistoryParameters : CmdletParametersBase
{
    #region Constructors

    #endregion

    #region Fields

    private string _surveyId;
    private bool _successState;
    private SyncType _syncType;
    #endregion

    #region Properties

    /// <summary>
    /// No check is made here, so a null survey id is stored and returned as is.
    /// </summary>
    public string SurveyId
    {
        get
        {
            EnsureInitialized();
            return _surveyId;
        }
        set
        {
            // Nothing to check here
            _surveyId = value;
        }
    }


    public bool SuccessState
    {
        get
        {
            EnsureInitialized();
            return _successState;
        }
        set
        {
            Ensure.ArgumentNotNull(value, "SuccessState");
            _successState = value;
        }
    }

    /// <summary>
    /// Keeps the enum's default value when the input has no SyncType key.
    /// </summary>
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

    #region Methods

    /// <summary>
    /// Returns a string indicating current state of the instance
    /// </summary>
    /// <returns>Returns a string indicating current state of the instance.</returns>
    public override string ToString()
    {
        // Reads all three guarded getters, so it throws InvalidOperationException before
        // Initialize.
        return "Survey id: {0}, Success state: {1}, Sync type: {2}".FormatInvariant(this.SurveyId, this.SuccessState, this.SyncType);
    }

    #endregion
}
