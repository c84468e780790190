/*
 * Adds the instructions PDF's MD5 text and access URI to the survey id. Only the MD5 setter runs
 * Ensure.ArgumentNotNull; the URI takes any value. With no ToString override, the log shows only
 * the survey id.
 */
using TordeRia;

namespace Nfield.Capi.Client.Core.CmdletParameters
{
    internal sealed class DownloadInstructionsPdfParameters : SurveyIdParameters
    {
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

        public string InstructionsPdfAccessUri
        {
            get
            {
                EnsureInitialized();
                return _instructionsPdfAccessUri;
            }
            set
            {
                _instructionsPdfAccessUri = value;
            }
        }

        #endregion
    }
}
