/*
 * Extends SurveyIdParameters with an MD5 string and an access URI for an instructions PDF, both
 * filled by Initialize and readable only afterwards.
 */
using TordeRia;

namespace Nfield.Capi.Client.Core.CmdletParameters;

internal sealed class DownloadInstructionsPdfParameters : SurveyIdParameters
{
    #region Constructors

    #endregion

    #region Fields

    private string _instructionsPdfMd5;
    private string _instructionsPdfAccessUri;

    #endregion

    #region Properties

    public string InstructionsPdfMd5
    {
        get
        {
            EnsureInitialized();
            return _instructionsPdfMd5;
        }
        set
        {
            Ensure.ArgumentNotNull(value, "InstructionsPdfMd5");
            _instructionsPdfMd5 = value;
        }
    }

    /// <summary>
    /// Unlike the MD5 value, this accepts null, so code reading it must allow for a missing URI.
    /// </summary>
    public string InstructionsPdfAccessUri
    {
        get
        {
            EnsureInitialized();
            return _instructionsPdfAccessUri;
        }
        set
        {
            // Nothing to check
            _instructionsPdfAccessUri = value;
        }
    }
    #endregion

    #region Methods
    #endregion
}
