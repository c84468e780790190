/*
 * Survey id parameters with an unchecked IsInitialLogon flag.
 */
namespace Nfield.Capi.Client.Core.CmdletParameters
{
    internal sealed class PrepareDownloadCmdletParameters : SurveyIdParameters
    {
        public bool IsInitialLogon { get; set; }
    }
}
