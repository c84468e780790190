/*
 * Finds Nancy views as precompiled classes inside template assemblies rather than as files. A
 * lookup checks a per-template cache first, then the user's template assembly, then the default
 * template assembly, and throws when none has the view. Assembly hits are cached as factories
 * under a key combining the interview domain and template name, so one view name can resolve
 * differently per domain. Every access to the shared cache goes through one lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Nancy;
using Nancy.ViewEngines;
using Newtonsoft.Json;
using Serilog;
using TordeRia;
using Newtonsoft.Json.Linq;
using Nfield.Capi.Client.Core.Utilities;

using Nfield.Capi.Client.Core.Interviewing;

namespace Nfield.Capi.Client.Core
{
	public class CompiledViewLocator : IViewLocator
	{
		private const string ViewExtension = "cshtml";
		private readonly ILogger _log;
		private readonly IPathProvider _pathProvider;
		private readonly IFileAccess _fileAccess;
		private readonly IAssemblyTypesLoader _assemblyTypesLoader;

		/// <summary>
		/// Keyed by domain and template name, then view name. Guarded by _cacheLock.
		/// </summary>
		private readonly IDictionary<string, IDictionary<string, Func<ViewLocationResult>>>
			_viewLocationResultCaches =
				new Dictionary<string, IDictionary<string, Func<ViewLocationResult>>>();

		/// <summary>
		/// Taken around every read and write of the nested cache dictionaries.
		/// </summary>
		private readonly object _cacheLock = new object();

		/// <summary>
		/// The default template assembly path does not depend on the domain, so it gets one shared
		/// key; any other template is prefixed with the current domain, e.g. domain 42 and template
		/// Blue give "42/Blue".
		/// </summary>
		private static string CacheKey(string templateName) => templateName == "DefaultTemplate"
			? templateName
			: FormattableString.Invariant($"{InterviewContextData.Instance.DomainId}/{templateName}");

		public CompiledViewLocator(IPathProvider pathProvider, IFileAccess fileAccess, IAssemblyTypesLoader assemblyTypesLoader,
			ILogger log)
		{
			Ensure.ArgumentNotNull(pathProvider, nameof(pathProvider));
			Ensure.ArgumentNotNull(fileAccess, nameof(fileAccess));
			Ensure.ArgumentNotNull(assemblyTypesLoader, nameof(assemblyTypesLoader));
			Ensure.ArgumentNotNull(log, nameof(log));

			_pathProvider = pathProvider;
			_fileAccess = fileAccess;
			_assemblyTypesLoader = assemblyTypesLoader;
			_log = log.ForContext(GetType());
		}

		[SecurityCritical]
		public ViewLocationResult LocateView(string viewName, NancyContext context)
		{
			Ensure.ArgumentNotNullOrEmptyString(viewName, nameof(viewName));

			var viewLocationStopWatch = Stopwatch.StartNew();
			try
			{
				_log.Debug(
					FormattableString.Invariant($"Locating view {viewName} | Root Path {_pathProvider.RootPath}"));

				// A null or empty user template becomes the default template name, and in that
				// case both template probes below search the default assembly.
				var templateCacheName = InterviewContextData.Instance.UserTemplate.NullOrEmptyAs("DefaultTemplate");

				var viewResult = LocateViewInCache(templateCacheName, viewName);

				viewResult = viewResult ??
				             LocateViewInTemplate(templateCacheName, viewName);

				viewResult = viewResult ??
				             LocateViewInTemplate("DefaultTemplate", viewName);

				return viewResult ?? throw new InvalidOperationException("View implementation not found: " + viewName);
			}
			finally
			{
				// Runs in finally so the timing is logged even when no view is found and the
				// exception is thrown.
				viewLocationStopWatch.Stop();
				_log.Debug(
					FormattableString.Invariant(
						$"Elapsedmillisecond for LocateView is: {viewLocationStopWatch.ElapsedMilliseconds} | viewName is: {viewName}"));
			}
		}

		private ViewLocationResult LocateViewInTemplate(string templateName, string viewName)
		{
			if (templateName.IsNullOrEmpty())
			{
				return null;
			}

			var templateViewsDll = templateName == "DefaultTemplate"
				? _pathProvider.DefaultTemplateDllFile
				: _pathProvider.TemplateDllFilePath(InterviewContextData.Instance.DomainId, templateName);

			// Keeps only the last path segment without its extension, e.g. "Shared/Page.cshtml"
			// becomes "Page".
			var viewNameWithoutExtension =
				Path.GetFileNameWithoutExtension(viewName.Split('/').Last());
			if (_fileAccess.FileExists(templateViewsDll))
			{
				var assemblyTypes = _assemblyTypesLoader.GetAssemblyTypes(templateViewsDll);
				// A class with the _Capi suffix wins over a plain class of the same name;
				// SingleOrDefault throws if the assembly holds more than one type with the
				// searched name.
				var fullClassName = assemblyTypes
					.SingleOrDefault(i => i.Name == viewNameWithoutExtension + "_Capi")?.FullName;

				if (fullClassName == null)
				{
					fullClassName = assemblyTypes
						.SingleOrDefault(i => i.Name == viewNameWithoutExtension)?.FullName;
				}
				
				_log.Debug(FormattableString.Invariant(
					$"Locating view - templateCacheName: {templateName}, viewName: {viewName}, templateViewsDll: {templateViewsDll}, fullClassName: {fullClassName}"));

				if (!fullClassName.IsNullOrEmpty())
				{
					_log.Debug(FormattableString.Invariant(
						$"Adding to cache - templateCacheName: {templateName}, viewName: {viewName}, templateViewsDll: {templateViewsDll}, fullClassName: {fullClassName}"));
					return AddToCache(templateName, viewName, templateViewsDll, fullClassName);
				}
			}

			return null;
		}

		[SecurityCritical]
		public Type GetType() => base.GetType();
		
		private ViewLocationResult AddToCache(string templateName, string viewName, string templateViewsDll,
			string fullClassName)
		{
			// A factory is stored rather than a result, so every cache hit builds a new
			// ViewLocationResult whose location is the assembly path, whose name is the class name
			// and whose contents are an empty reader.
			Func<ViewLocationResult> viewLocationResult =
				() => new ViewLocationResult(templateViewsDll, fullClassName, ViewExtension, () => new StringReader(""));

			var cacheKey = CacheKey(templateName);
			lock (_cacheLock)
			{
				if (!_viewLocationResultCaches.ContainsKey(cacheKey))
				{
					_viewLocationResultCaches.Add(cacheKey,
						new Dictionary<string, Func<ViewLocationResult>>());
				}

				// Overwrites any earlier entry for this view under the same key.
				_viewLocationResultCaches[cacheKey][viewName] = viewLocationResult;
			}
			return viewLocationResult();
		}

		private ViewLocationResult LocateViewInCache(string templateName, string viewName)
		{
			lock (_cacheLock)
			{
				_log.Debug(FormattableString.Invariant(
					$"Locating View In Cache - viewLocationResultCaches size: {_viewLocationResultCaches.Count} - template name: {templateName} view name: {viewName}"));

				// Only the key for the requested template is checked, so a view found through the
				// default fallback, cached under the default key, is not found here while a user
				// template is set.
				if (_viewLocationResultCaches.TryGetValue(CacheKey(templateName), out var viewLocationResultCache))
				{
					_log.Debug(
						FormattableString.Invariant($"Locating View In Cache - cache size: {viewLocationResultCache.Count}"));

					if (viewLocationResultCache.TryGetValue(viewName, out var viewFunc))
					{
						_log.Debug(FormattableString.Invariant($"successfully retreived the view from the cache - view: {viewName}"));
						return viewFunc();
					}
				}
			}

			return null;
		}
	}
}
