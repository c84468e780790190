/*
 * Wraps the TemplateInfo of the template being synced; the setter runs Ensure.ArgumentNotNull.
 * DeleteLocalThemesParameters derives from it.
 */
using Nfield.Capi.Client.Core.ClientData;
using TordeRia;

namespace Nfield.Capi.Client.Core.CmdletParameters
{
    internal class SyncTemplateParameters : CmdletParametersBase
    {
        #region Fields

        private TemplateInfo _templateInfo;

        #endregion

        #region Properties

        public TemplateInfo TemplateInfo
        {
            get
            {
                EnsureInitialized();
                return _templateInfo;
            }
            set
            {
                Ensure.ArgumentNotNull(value, "TemplateInfo");
                _templateInfo = value;
            }
        }

        #endregion

        #region Overrides of CmdletParametersBase
        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            return string.Format("Domain id: {0}, Template id: {1}, File size: {2}",
                TemplateInfo.DomainId,
                TemplateInfo.TemplateId,
                TemplateInfo.FileSize);
        }
        #endregion
    }
}
