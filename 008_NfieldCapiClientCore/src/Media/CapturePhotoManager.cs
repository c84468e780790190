/*
 * Captures a photo through the camera launcher and stores it for a survey. The image is compressed
 * in a temporary file, signed, and encrypted to the destination path, and the web page is told the
 * resulting file name through a script call. CapturePhoto only records the destination, key and
 * quality in fields and starts the camera; the work happens in OnPhotoCaptured when the launcher
 * calls back. Because this state lives in fields, a second CapturePhoto before the callback
 * replaces the first call's destination and quality.
 */
using System;
using System.Globalization;
using System.Text;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Plugins;
using Nfield.Capi.Client.Core.Utilities;
using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.Logging;
using TordeRia.Nfield.Signing;
using Serilog;

namespace Nfield.Capi.Client.Core.Media
{
    /// <summary>
    /// Provides simple functionality to capture photos from within the WebContainer.
    /// </summary>
    [Binding(typeof(ICapturePhotoManager))]
    internal class CapturePhotoManager : ICapturePhotoManager
    {
        private readonly IEvaluatePlugin _evalPlugin;
        private readonly ICameraLauncher _cameraLauncher;
        private readonly ILogger _log;
        private readonly IEncryptionFacade _encryptionFacade;
        private readonly IPathProvider _pathProvider;
        private readonly IFileAccess _fileAccess;
        private readonly IDataSigner _dataSigner;
        private readonly IImageCompressor _imageCompressor;
        /// <summary>
        /// These fields carry one request from CapturePhoto to the camera callback.
        /// </summary>
        private string _tempPath;
        private string _mediaDestinationFilePath;
        private string _encryptKey;
        private PhotoQuality _photoQuality;

        public CapturePhotoManager(IEvaluatePlugin evalPlugin, ICameraLauncher cameraLauncher, ILogger log, 
            IEncryptionFacade encryptionFacade, IPathProvider pathProvider, IFileAccess fileAccess,
            IDataSigner dataSigner,
            IImageCompressor imageCompressor)
        {
            Ensure.ArgumentNotNull(evalPlugin, "evalPlugin");
            Ensure.ArgumentNotNull(cameraLauncher, "cameraLauncher");
            Ensure.ArgumentNotNull(log, "log");
            Ensure.ArgumentNotNull(encryptionFacade, "encryptionFacade");
            Ensure.ArgumentNotNull(pathProvider, "pathProvider");
            Ensure.ArgumentNotNull(fileAccess, "fileAccess");
            Ensure.ArgumentNotNull(dataSigner, "dataSigner");
            Ensure.ArgumentNotNull(imageCompressor, "imageCompressor");
            _evalPlugin = evalPlugin;
            _cameraLauncher = cameraLauncher;
            _log = log.ForContext(GetType());
            _encryptionFacade = encryptionFacade;
            _pathProvider = pathProvider;
            _fileAccess = fileAccess;
            _dataSigner = dataSigner;
            _imageCompressor = imageCompressor;
        }

        public void CapturePhoto(string mediaDestinationFilePath, string encryptKey)
        {
            CapturePhoto(mediaDestinationFilePath, encryptKey, PhotoQuality.Default);
        }

        public void CapturePhoto(string mediaDestinationFilePath, string encryptKey, PhotoQuality photoQuality)
        {
            _tempPath = _pathProvider.TemporaryPublicImageFilePath;
            _log.WithCustomProperty("TempPath", _tempPath).Debug("capture media temp path");
            _mediaDestinationFilePath = mediaDestinationFilePath;
            _encryptKey = encryptKey;
            _photoQuality = photoQuality;
            // The launcher is given OnPhotoCaptured as a callback with a success flag, and nothing
            // is stored until that callback runs.
            _cameraLauncher.Launch(_tempPath, OnPhotoCaptured);
        }

        public string FileExtension
        {
            get { return "jpg"; }
        }

        private void InvokeCallback(string methodName, string parameters)
        {
            // For example, method "MediaRecorder.mediaCaptured" with "'a.jpg'" becomes
            // NFIELD.CLIENT.MediaRecorder.mediaCaptured('a.jpg');. Parameters are inserted
            // verbatim, with no escaping.
            var s = string.Format(CultureInfo.InvariantCulture, "NFIELD.CLIENT.{0}({1});", methodName, parameters);
            _evalPlugin.ExecuteScript(s);
        }

        private void OnPhotoCaptured(bool isSuccess)
        {
            string mediaFileName;
            try
            {
                mediaFileName = CopyCapturedMediaFile(isSuccess);
            }
            catch (Exception ex)
            {
                _log.Error(ex, "Storing the captured photo failed");
                mediaFileName = string.Empty;
            }
            // Per-capture state is cleared before the page is notified; the encryption key is left
            // in place.
            _tempPath = null;
            _mediaDestinationFilePath = null;
            _photoQuality = PhotoQuality.Default;
            InvokeCallback("MediaRecorder.mediaCaptured",
                string.Format(CultureInfo.InvariantCulture, "'{0}'", mediaFileName));
        }

        private string CopyCapturedMediaFile(bool isSuccess)
        {
            try
            {
            if (isSuccess)
            {
                // Compression runs first, and both signing and encryption read from the temp path
                // afterwards.
                _imageCompressor.Compress(_tempPath, _photoQuality);
                using (var temporaryMediaFile = _fileAccess.OpenRead(_tempPath))
                using (var mediaSignatureFile = _fileAccess.Create($"{_mediaDestinationFilePath}.hmac512"))
                {
                    //write interviwerId to file for later anonymization
                    var interviewerId = Encoding.Unicode.GetBytes(CurrentUser.Current.InterviewerId);
                    mediaSignatureFile.Write(interviewerId, 0, interviewerId.Length);

                    // The signature is written right after the UTF-16 interviewer id bytes and is
                    // computed over the image stream with the user's signing key.
                    var mediaSignature = _dataSigner.Sign(CurrentUser.Current.SigningKey, temporaryMediaFile);
                    mediaSignatureFile.Write(mediaSignature, 0, mediaSignature.Length);
                }

                // A fresh read stream makes encryption start from the beginning of the file.
                using (var temporaryMediaFile = _fileAccess.OpenRead(_tempPath))
                using (var encryptedMediaFile = _fileAccess.Create(_mediaDestinationFilePath))
                {
                    _encryptionFacade.Encrypt(_encryptKey, temporaryMediaFile, encryptedMediaFile);
                }
            }
            }
            finally
            {
                // The temp file is deleted whether the capture succeeded, was cancelled or threw.
                _fileAccess.DeleteFile(_tempPath);
            }
            // Only the file name, without the folder, goes back to the page, and a cancelled
            // capture yields an empty string.
            return isSuccess ? _fileAccess.GetFileName(_mediaDestinationFilePath) : string.Empty;
        }
    }
}
