/*
 * Adds an initial-logon flag that, unlike guarded members, can be read before Initialize.
 */
namespace Nfield.Capi.Client.Core.CmdletParameters;

internal sealed class PrepareDownloadCmdletParameters : SurveyIdParameters
{
    #region Properties
    public bool IsInitialLogon { get; set; }
    #endregion

}
