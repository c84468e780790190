/*
 * Adds a dictionary from string keys to bool values to the survey id parameters for uploading
 * captured media.
 */
using System.Collections.Generic;
using TordeRia;

namespace Nfield.Capi.Client.Core.CmdletParameters
{
  internal sealed class UploadCapturedMediaParameters : SurveyIdParameters
  {
    private IDictionary<string, bool> _interviews;

    #region Browsable properties

    public IDictionary<string, bool> Interviews
    {
      get
      {
        EnsureInitialized();
        return _interviews;
      }
      set
      {
        Ensure.ArgumentNotNull(value, "Interviews");
        _interviews = value;
      }
    }
    #endregion
  }
}
