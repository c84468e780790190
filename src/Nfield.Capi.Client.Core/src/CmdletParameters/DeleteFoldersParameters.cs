/*
 * Names a root folder and the folders under it to delete. Both setters run Ensure.ArgumentNotNull
 * on the value, and both getters call EnsureInitialized first. ToString turns the root path into a
 * shortened log form through LogHelper.
 */
using System.Collections.Generic;
using System.Linq;
using Nfield.Capi.Client.Core.Utilities;
using TordeRia;

namespace Nfield.Capi.Client.Core.CmdletParameters
{
    internal sealed class DeleteFoldersParameters : CmdletParametersBase
    {
        #region Fields

        private string _rootFolder;

        private IEnumerable<string> _foldersToDelete;

        #endregion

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

        #region Overrides of CmdletParametersBase

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            // Reads the fields directly, so EnsureInitialized is not called here. When LogHelper
            // says the root path cannot be shortened, the whole log string is empty.
            if (!LogHelper.CanPathBeShortened(_rootFolder))
            {
                return string.Empty;
            }

            // Count() walks the sequence when it is not a collection, so a lazy query runs again
            // here. With three folders this gives "RootFolder: " followed by the shortened path
            // and ", Folders To Delete: 3".
            return string.Format("RootFolder: {0}, Folders To Delete: {1}", LogHelper.ShortenPath(_rootFolder), _foldersToDelete.Count());
        }
        #endregion
    }
}
