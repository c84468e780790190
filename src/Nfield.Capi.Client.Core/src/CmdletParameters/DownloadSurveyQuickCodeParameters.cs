/*
 * Adds the quick code file's MD5 text and access URI to the survey id. Only the MD5 setter runs
 * Ensure.ArgumentNotNull; the URI takes any value. With no ToString override, the log shows only
 * the survey id.
 */
using TordeRia;

namespace Nfield.Capi.Client.Core.CmdletParameters
{
    internal sealed class DownloadSurveyQuickCodeParameters : SurveyIdParameters
    {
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

        public string QuickCodeAccessUri
        {
            get
            {
                EnsureInitialized();
                return _quickCodeAccessUri;
            }
            set
            {
                _quickCodeAccessUri = value;
            }
        }

        #endregion
    }
}
