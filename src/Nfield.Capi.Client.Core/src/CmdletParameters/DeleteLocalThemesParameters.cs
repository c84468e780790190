/*
 * Adds a list of themes to delete on top of the template info inherited from
 * SyncTemplateParameters. The setter runs Ensure.ArgumentNotNull and the getter calls
 * EnsureInitialized first.
 */
using System.Collections.Generic;
using System.Linq;
using TordeRia;

namespace Nfield.Capi.Client.Core.CmdletParameters
{
    internal sealed class DeleteLocalThemesParameters : SyncTemplateParameters
    {
        #region Fields

        private IEnumerable<string> _themesToDelete;

        #endregion

        #region Properties

        public IEnumerable<string> ThemesToDelete
        {
            get
            {
                EnsureInitialized();
                return _themesToDelete;
            }
            set
            {
                Ensure.ArgumentNotNull(value, "ThemesToDelete");
                _themesToDelete = value;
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
            return string.Format("Themes To Delete: {0}", ThemesToDelete.Count());
        }

        #endregion
    }
}
