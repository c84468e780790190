/*
 * Gives Nancy its root path by forwarding to the path provider's NancyRootPath; the bootstrapper
 * names this type as its root path provider.
 */
using System;
using System.Security;
using Nancy;
using Nfield.Capi.Client.Core.Utilities;

namespace Nfield.Capi.Client.Core
{
	public class EmptyFolderRootPathProvider: IRootPathProvider
	{
		private readonly IPathProvider _pathProvider;

		public EmptyFolderRootPathProvider(IPathProvider pathProvider)
		{
			_pathProvider = pathProvider;
		}

		[SecurityCritical]
		public string GetRootPath() => _pathProvider.NancyRootPath;

		[SecurityCritical]
		public Type GetType() => base.GetType();
	}
}
