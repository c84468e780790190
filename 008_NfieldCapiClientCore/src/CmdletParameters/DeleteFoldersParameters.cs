/*
 * Holds a root folder path and a collection of folder names to delete, both filled by the base
 * class's Initialize. Both setters reject null, and both getters throw until Initialize has run.
 */
using System.Collections.Generic;
using TordeRia;

namespace Nfield.Capi.Client.Core.CmdletParameters;

internal sealed class DeleteFoldersParameters : CmdletParametersBase
{
    #region Constructors

    #endregion

    #region Fields

    private string _rootFolder;
    private IEnumerable<string> _foldersToDelete;

    #endregion

    #region Properties

    public string RootFolder
    {
        get
        {
            EnsureInitialized();
            return _rootFolder;
        }
        set
        {
            Ensure.ArgumentNotNull(value, "RootFolder");
            _rootFolder = value;
        }
    }


    /// <summary>
    /// Only the reference is checked, so an empty sequence is accepted; the sequence is stored as
    /// given rather than copied.
    /// </summary>
    public IEnumerable<string> FoldersToDelete
    {
        get
        {
            EnsureInitialized();
            return _foldersToDelete;
        }
        set
        {
            Ensure.ArgumentNotNull(value, "FoldersToDelete");
            _foldersToDelete = value;
        }
    }
    #endregion

    #region Methods

    #endregion
}
