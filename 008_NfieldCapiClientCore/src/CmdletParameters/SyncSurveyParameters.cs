/*
 * Adds an update-if-exists flag and the survey's media file lists to the survey id parameters.
 */
using TordeRia;
using Nfield.Capi.Client.Core.ClientData;

namespace Nfield.Capi.Client.Core.CmdletParameters
{

  internal sealed class SyncSurveyParameters : SurveyIdParameters
  {
    public const long DefaultSurveySize = 900;
    private bool _updateIfExists;

    #region Browsable properties

    public bool UpdateIfExists
    {
      get
      {
        EnsureInitialized();
        return _updateIfExists;
      }
      set { _updateIfExists = value; }
    }

    /// <summary>
    /// SurveyMediaFiles is a plain auto-property, so unlike UpdateIfExists its getter does not call
    /// EnsureInitialized.
    /// </summary>
    public SurveyMediaFiles SurveyMediaFiles { get; set; }

    #endregion

    /// <summary>
    /// ToString wraps the inherited survey id text and adds the flag.
    /// </summary>
    public override string ToString()
    {
      return "{0}, Update if exists: {1}".FormatInvariant(base.ToString(), UpdateIfExists);
    }
  }
}
