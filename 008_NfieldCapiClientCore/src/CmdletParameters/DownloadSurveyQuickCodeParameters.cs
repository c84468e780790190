/*
 * Extends SurveyIdParameters with an MD5 string and an access URI for a quick code file, both
 * filled by Initialize and readable only afterwards.
 */
using TordeRia;

namespace Nfield.Capi.Client.Core.CmdletParameters;

internal sealed class DownloadSurveyQuickCodeParameters : SurveyIdParameters
{
    #region Constructors

    #endregion

    #region Fields

    private string _quickCodeMd5;
    private string _quickCodeAccessUri;
    #endregion

    #region Properties

    public string QuickCodeMd5
    {
        get
        {
            EnsureInitialized();
            return _quickCodeMd5;
        }
        set
        {
            Ensure.ArgumentNotNull(value, "QuickCodeMd5");
            _quickCodeMd5 = value;
        }
    }

    /// <summary>
    /// Unlike the MD5 value, this accepts null, so code reading it must allow for a missing URI.
    /// </summary>
    public string QuickCodeAccessUri
    {
        get
        {
            EnsureInitialized();
            return _quickCodeAccessUri;
        }
        set
        {
            // Nothing to check
            _quickCodeAccessUri = value;
        }
    }
    #endregion

    #region Methods
    #endregion
}
