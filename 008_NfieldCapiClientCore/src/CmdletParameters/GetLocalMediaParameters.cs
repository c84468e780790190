/*
 * Extends SurveyIdParameters with a path that must be neither null nor empty and can be read only
 * after Initialize.
 */
using TordeRia;

namespace Nfield.Capi.Client.Core.CmdletParameters;

internal sealed class GetLocalMediaParameters : SurveyIdParameters
{
    #region Fields

    private string _path;
    #endregion

    #region Properties

    public string Path
    {
        get
        {
            EnsureInitialized();
            return _path;
        }
        set
        {
            Ensure.ArgumentNotNullOrEmptyString(value, "Path");
            _path = value;
        }
    }

    #endregion
}
