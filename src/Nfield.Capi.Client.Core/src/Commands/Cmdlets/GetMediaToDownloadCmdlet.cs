/*
 * Filters the server's media list for a survey down to the files that need downloading. A file is
 * kept when its name is absent from the local list or when the file hasher reports that the local
 * copy's hash differs from the server hash.
 */
using System.Collections.Generic;
using System.Linq;
using Nfield.Capi.Client.Core.CmdletParameters;
using Nfield.Capi.Client.Core.Utilities;
using TordeRia;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
	[CmdletDefinition("GetMediaToDownload")]
	internal sealed class GetMediaToDownloadCmdlet
		: CmdletWithResultBase<IEnumerable<FileWithHash>, GetMediaToDownloadParameters>
	{
		private readonly IFileHasher _fileHasher;

		public GetMediaToDownloadCmdlet(IFileHasher fileHasher)
		{
			Ensure.ArgumentNotNull(fileHasher, "fileHasher");
			_fileHasher = fileHasher;
		}

		protected override IEnumerable<FileWithHash> Execute(GetMediaToDownloadParameters parameters)
		{
			Ensure.ArgumentNotNull(parameters, "parameters");

			var surveyId = parameters.SurveyId;
			var mediaOnServer = parameters.MediaOnServer;
			// The local names are materialized once, so each Contains call scans a list instead of
			// re-enumerating the caller's sequence.
			var localMedia = parameters.LocalMedia.ToList();
			var folder = System.IO.Path.Combine(parameters.LocalFilePath, surveyId);

			// The || short-circuits, so only files already present locally are hashed. The result
			// is lazy: hashing runs on enumeration, and again on each re-enumeration. Example:
			// server {a.jpg, b.jpg}, local {a.jpg} gives b.jpg unconditionally, and a.jpg only if
			// its hash changed.
			return mediaOnServer.Where(m => !localMedia.Contains(m.FileName) || IsHashChanged(folder, m));
		}

		/// <summary>
		/// The local file is located as the survey folder joined with the server's file name, and
		/// that path is compared against the server hash.
		/// </summary>
		private bool IsHashChanged(string folder, FileWithHash file)
		{
			return _fileHasher.IsHashChanged(System.IO.Path.Combine(folder, file.FileName), file.Hash);
		}
	}
}
