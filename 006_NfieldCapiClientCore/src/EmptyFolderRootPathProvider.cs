/*
 * Supplies Nancy's root path from the injected path provider's NancyRootPath, read again on every
 * call.
 */
using Nancy;
using Nfield.Capi.Client.Core.Utilities;

namespace Nfield.Capi.Client.Core
{
    public class EmptyFolderRootPathProvider : IRootPathProvider
    {
        private readonly IPathProvider _pathProvider;

        public EmptyFolderRootPathProvider(IPathProvider pathProvider)
        {
            _pathProvider = pathProvider;
        }

        public string GetRootPath()
        {
            return _pathProvider.NancyRootPath;
        }
    }
}
