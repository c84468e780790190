/*
 * Holds a template name whose setter runs Ensure.ArgumentNotNullOrEmptyString; ToString logs it as
 * "TemplateName: " followed by the name.
 */
using TordeRia;

namespace Nfield.Capi.Client.Core.CmdletParameters
{
    internal sealed class GetLocalThemesParameters : CmdletParametersBase
    {
        #region Fields

        private string _templateName;

        #endregion

        #region Properties

        public string TemplateName
        {
            get
            {
                EnsureInitialized();
                return _templateName;
            }

            set
            {
                Ensure.ArgumentNotNullOrEmptyString(value, "TemplateName");
                _templateName = value;
            }
        }

        #endregion

        public override string ToString()
        {
            return "TemplateName: " + TemplateName;
        }
    }
}
