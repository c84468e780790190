/*
 * Works out how many bytes of sampling point images a survey still needs to download. Execute
 * returns 0 when the survey lacks the sampling point images feature. Otherwise it fetches the
 * survey's full sampling point list from the server and keeps only points that have both an image
 * name and an MD5. It gets the local image names through the cmdlet invoker, then sums ImageSize
 * over the points whose image is missing locally or whose local file hash no longer matches the
 * server MD5.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using TordeRia;
using TordeRia.Nfield;
using Nfield.Capi.Client.Core.CmdletParameters;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Communication;
using Nfield.Capi.Client.Core.Utilities;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
	[CmdletDefinition("DetermineSamplingPointImageDownloadSize")]
	internal class DetermineSamplingPointImageDownloadSizeCmdlet : CmdletWithResultBase<long, SurveyInfoParameters>
	{
		private readonly IClientSession _clientSession;
		private readonly ICmdletInvoker _cmdletInvoker;
		private readonly IPathProvider _pathProvider;
		private readonly IFileHasher _fileHasher;

		public DetermineSamplingPointImageDownloadSizeCmdlet(IClientSessionProvider clientSessionProvider, ICmdletInvoker cmdletInvoker, IPathProvider pathProvider, IFileHasher fileHasher)
		{
			Ensure.ArgumentNotNull(clientSessionProvider, "clientSessionProvider");
			Ensure.ArgumentNotNull(cmdletInvoker, "cmdletInvoker");
			Ensure.ArgumentNotNull(pathProvider, "pathProvider");
			Ensure.ArgumentNotNull(fileHasher, "fileHasher");

			_clientSession = clientSessionProvider.CurrentSession;
			_cmdletInvoker = cmdletInvoker;
			_pathProvider = pathProvider;
			_fileHasher = fileHasher;
		}

		/// <summary>
		/// Example: three points with sizes 100, 200 and 300. The first image is absent locally,
		/// the second is present with a matching hash, the third is present with a different hash.
		/// Execute returns 100 + 300 = 400.
		/// </summary>
		protected override long Execute(SurveyInfoParameters parameters)
		{
			Ensure.ArgumentNotNull(parameters, "parameters");

			var surveyInfo = parameters.SurveyInfo;
			// Surveys without the feature cost nothing to sync, so the server call is skipped
			// entirely.
			if (!surveyInfo.HasFeatures(SurveyFeatures.HasSamplingPointImages))
				return 0;

			string surveyId = surveyInfo.SurveyId;

			var url = string.Format(CultureInfo.InvariantCulture, "SamplingPoints/{0}", surveyId);
			var allSamplingPoints = _clientSession.DownloadData<IEnumerable<SamplingPoint>>(url).ToList();

			// A point missing either the name or the MD5 cannot be located or compared, so it adds
			// nothing to the total.
			var samplingPoints = allSamplingPoints.Where(sp => sp.ImageName != null && sp.ImageMD5 != null).ToList();

			// Materialised once so that each Contains check in IsImageNewOrUpdated scans a list
			// rather than re-running the invoker.
			var localSamplingPointImages = _cmdletInvoker.GetLocalMedia(surveyId, _pathProvider.SamplingPointImagesPath).ToList();
			// Images live in a per-survey subfolder of the sampling point images path;
			// IsImageNewOrUpdated hashes files under this folder.
			var folder = Path.Combine(_pathProvider.SamplingPointImagesPath, surveyId);

			var filteredSamplingPoints = samplingPoints.Where(
				samplingPoint => IsImageNewOrUpdated(folder, samplingPoint, localSamplingPointImages)).ToList();

			// Sum over an empty list yields 0, so a survey whose images are all current reports no
			// download.
			return filteredSamplingPoints.Sum(sp => sp.ImageSize);
		}

		/// <summary>
		/// The hash check runs only when the name is already local, because of the short-circuit in
		/// the condition below. A missing file is counted without touching the disk.
		/// </summary>
		private bool IsImageNewOrUpdated(string folder, SamplingPoint samplingPoint, IEnumerable<string> localimages)
		{
			return !localimages.Contains(samplingPoint.ImageName) ||
				   _fileHasher.IsHashChanged(Path.Combine(folder, samplingPoint.ImageName), samplingPoint.ImageMD5);
		}
	}
}
