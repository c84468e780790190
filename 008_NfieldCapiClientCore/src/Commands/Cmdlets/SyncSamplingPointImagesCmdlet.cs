/*
 * Keeps a survey's sampling point image files in line with the sampling points passed in. Only
 * points that carry both an image name and an MD5 count. An image is downloaded when its name is
 * missing from local media or its file hash differs. Downloads go out as requests of up to ten
 * sampling point ids, each response saved as a numbered zip chunk. Local images no longer named
 * are then deleted, and only after that are the chunks unzipped, with the chunk count telling the
 * writer how many there are.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

using Ionic.Zip;

using TordeRia;
using TordeRia.Logging;
using Nfield.Capi.Client.Core.CmdletParameters;
using Nfield.Capi.Client.Core.Communication;
using Nfield.Capi.Client.Core.Utilities;

using Serilog;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
	[CmdletDefinition("SyncSamplingPointImages")]
	internal sealed class SyncSamplingPointImagesCmdlet : CmdletBase<SyncSamplingPointImagesParameters>
	{
		// Download the sampling point images in chunks of 10.
		private const int SamplingPointImagesChunkSize = 10;

		private readonly ILogger _log;

		private readonly IPathProvider _pathProvider;

		private readonly IFileHasher _fileHasher;

		private readonly IClientSession _clientSession;

		private readonly ISamplingPointImageWriter _samplingPointImageWriter;

		private readonly IUrlEncoder _urlEncoder;

		private readonly ICmdletInvoker _cmdletInvoker;

		public SyncSamplingPointImagesCmdlet(ILogger log, IPathProvider pathProvider, IFileHasher fileHasher, IClientSessionProvider clientSessionProvider, ISamplingPointImageWriter samplingPointImageWriter, IUrlEncoder urlEncoder, ICmdletInvoker cmdletInvoker)
		{
			Ensure.ArgumentNotNull(log, "log");
			Ensure.ArgumentNotNull(pathProvider, "pathProvider");
			Ensure.ArgumentNotNull(fileHasher, "fileHasher");
			Ensure.ArgumentNotNull(clientSessionProvider, "clientSessionProvider");
			Ensure.ArgumentNotNull(samplingPointImageWriter, "samplingPointImageWriter");
			Ensure.ArgumentNotNull(urlEncoder, "urlEncoder");
			Ensure.ArgumentNotNull(cmdletInvoker, "cmdletInvoker");
			
			_log = log.ForContext(GetType());

			_pathProvider = pathProvider;
			_fileHasher = fileHasher;
			_clientSession = clientSessionProvider.CurrentSession;
			_samplingPointImageWriter = samplingPointImageWriter;
			_urlEncoder = urlEncoder;
			_cmdletInvoker = cmdletInvoker;
		}

		protected override void Execute(SyncSamplingPointImagesParameters parameters)
		{
			Ensure.ArgumentNotNull(parameters, "parameters");
			var surveyId = parameters.SurveyId;
			
			// Points without a name or MD5 are left out of both the download list and the keep
			// list, so a local image named only by such a point is deleted below.
			var samplingPointImagesToCheck = parameters.SamplingPoints.
				Where(sp => sp.ImageName != null && sp.ImageMD5 != null).ToList();
			
			// Get the local Sampling Point images.
			var localImages = _cmdletInvoker.GetLocalMedia(surveyId, _pathProvider.SamplingPointImagesPath).ToList();

			// Filter out sampling point images that haven't changed at all on the client.
			var folder = Path.Combine(_pathProvider.SamplingPointImagesPath, surveyId);
			// ToList runs the hash checks once, so the count check, download and unzip all see the
			// same list.
			var samplingPointImagesToDownload = samplingPointImagesToCheck.Where(
				samplingPoint => IsImageNewOrUpdated(folder, samplingPoint, localImages)).ToList();
			
			// Download sampling point images that don't exist or are changed on the client.
			var surveySamplingPointImagesChunkSize = 0;
			// With nothing to download the count stays 0, which also skips the unzip step.
			if (samplingPointImagesToDownload.Any())
			{
				surveySamplingPointImagesChunkSize = DownloadSamplingPointImages(samplingPointImagesToDownload, surveyId);
			}

			// Delete images that are no longer listed.
			var imagesToRemove = localImages.Except(samplingPointImagesToCheck.Select(m => m.ImageName));
			// Except yields distinct names absent from the listed names, using the default
			// case-sensitive string comparison.
			_samplingPointImageWriter.DeleteSamplingPointImageFiles(surveyId, imagesToRemove);

			// Unpack and move zips to appropriate folders.
			if (surveySamplingPointImagesChunkSize > 0)
			{
				// The same list and the count of saved chunks are passed on, matching chunk
				// indexes 0 up to count minus one.
				_samplingPointImageWriter.UnzipSamplingPointImages(surveyId, samplingPointImagesToDownload, surveySamplingPointImagesChunkSize);
			}
		}

		/// <summary>
		/// The OR short-circuits, so a file is hashed only when its name is already present
		/// locally, at folder/ImageName.
		/// </summary>
		private bool IsImageNewOrUpdated(string folder, ClientData.SamplingPoint samplingPoint, IEnumerable<string> localimages)
		{
			return !localimages.Contains(samplingPoint.ImageName) ||
				_fileHasher.IsHashChanged(Path.Combine(folder, samplingPoint.ImageName), samplingPoint.ImageMD5);
		}

		private int DownloadSamplingPointImages(IList<ClientData.SamplingPoint> samplingPointImagesToDownload, string surveyId)
		{
			int numsamplingPointImagesToDownload = samplingPointImagesToDownload.Count();
			// Ceiling division: 25 images give 1 + 24/10 = 3 requests, 10 give 1, and 1 gives 1.
			// The caller only passes a non-empty list.
			int imageRequestCount = (1 + ((numsamplingPointImagesToDownload - 1) / SamplingPointImagesChunkSize));
			for (var chunk = 0; chunk < imageRequestCount; chunk++)
			{
				var params_ = new List<string>();
				// The last chunk takes the remainder: with 25 images, chunk 2 holds min(25 - 20,
				// 10) = 5.
				var numSamplingPointImagesInChunk = Math.Min(numsamplingPointImagesToDownload - (chunk * SamplingPointImagesChunkSize), SamplingPointImagesChunkSize);
				for (var i = 0; i < numSamplingPointImagesInChunk; i++)
				{
					var samplingPoint = samplingPointImagesToDownload.ElementAt((chunk * SamplingPointImagesChunkSize) + i);
					// %5B and %5D are the URL encodings of [ and ], giving samplingPointIds[0]=id,
					// samplingPointIds[1]=id and so on. The index restarts at 0 in each chunk, and
					// only the id value goes through the encoder.
					params_.Add(string.Format(CultureInfo.InvariantCulture, "samplingPointIds%5B{0}%5D={1}", i, _urlEncoder.Encode(samplingPoint.SamplingPointId)));
				}

				string requestAddress = "Survey/" + surveyId + "/SamplingPointImages?" +
										string.Join("&", params_);

				// Each response is read whole into memory as one zip.
				byte[] imagesZip = _clientSession.DownloadData(requestAddress, true);

				// Log progress, so that it can be tracked.
				_log.WithCustomProperty("ByteCount", imagesZip.Length).Debug("Downloading sampling point images");

				// The chunk index keeps each request's zip separate, so the later unzip can go
				// through them all.
				_samplingPointImageWriter.SaveSamplingPointImagesZip(surveyId, imagesZip, chunk);
			}

			// Returns the number of requests made, which is the number of zips saved.
			return imageRequestCount;
		}
	}
}
