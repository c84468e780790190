/*
 * Extends SyncTemplateParameters with a non-null collection of themes to delete. Initialize fills
 * both this collection and the base class's public properties by name, because it reflects over
 * the runtime type.
 */
using System.Collections.Generic;
using TordeRia;

namespace Nfield.Capi.Client.Core.CmdletParameters;

internal sealed class DeleteLocalThemesParameters : SyncTemplateParameters
{
    #region Constructors

    #endregion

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

    #region Methods

    #endregion
}
