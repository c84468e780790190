/*
 * Captures a photo in two steps. CapturePhoto stores the destination, quality and the current
 * user's encryption key in fields and opens the camera on a temporary public image path.
 * PhotoCaptured, called later with the outcome, compresses the image, writes a signature file and
 * an encrypted copy at the destination, and deletes the plain image. It then reports the stored
 * file name to the page through MediaRecorder.mediaCaptured. Because this state lives in fields of
 * a singleton, PhotoCaptured must follow CapturePhoto, and a second CapturePhoto before it
 * overwrites the pending capture.
 */
using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.Logging;
using TordeRia.Nfield.Signing;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Core.Plugins;
using Nfield.Capi.Client.Core.Utilities;
using Serilog;
using System;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using CurrentUserImpl = Nfield.Capi.Client.Core.ClientData.ICurrentUser;

namespace Nfield.Capi.Client.Core.Media
{
    [Binding(typeof(ICapturePhotoManager), Behavior = BindingBehavior.Singleton)]
    internal class CapturePhotoManager : ICapturePhotoManager
    {
        /// <summary>
        /// Path of the unencrypted image written by the camera; it is cleared after each
        /// PhotoCaptured.
        /// </summary>
        private string _tempPath;

        private string _mediaDestinationFilePath;

        /// <summary>
        /// Read when capture starts, so encryption uses that user's key. The signing key, by
        /// contrast, is read later in CopyCapturedMediaFile.
        /// </summary>
        private string _encryptKey;
        private PhotoQuality _photoQuality;

        private readonly IEvaluatePlugin _evalPlugin;
        
        private readonly IEnvironmentFuncs _environmentFuncs;
        
        private readonly ILogger _log;

        private readonly IEncryptionFacade _encryptionFacade;

        private readonly IPathProvider _pathProvider;

        private readonly IFileAccess _fileAccess;

        private readonly IDataSigner _dataSigner;

        private readonly IImageCompressor _imageCompressor;

        private readonly CurrentUserImpl _currentUser;

        public CapturePhotoManager(IEvaluatePlugin evalPlugin, IEnvironmentFuncs environmentFuncs, ILogger log,
            IEncryptionFacade encryptionFacade, IPathProvider pathProvider, IFileAccess fileAccess,
            IDataSigner dataSigner, IImageCompressor imageCompressor, CurrentUserImpl currentUser)
        {
            Ensure.ArgumentNotNull(evalPlugin, "evalPlugin");
            Ensure.ArgumentNotNull(environmentFuncs, "environmentFuncs");
            Ensure.ArgumentNotNull(log, "log");
            Ensure.ArgumentNotNull(encryptionFacade, "encryptionFacade");
            Ensure.ArgumentNotNull(pathProvider, "pathProvider");
            Ensure.ArgumentNotNull(fileAccess, "fileAccess");
            Ensure.ArgumentNotNull(dataSigner, "dataSigner");
            Ensure.ArgumentNotNull(imageCompressor, "imageCompressor");
            Ensure.ArgumentNotNull(currentUser, "currentUser");
            _evalPlugin = evalPlugin;
            _environmentFuncs = environmentFuncs;
            _log = log.ForContext(GetType());
            _encryptionFacade = encryptionFacade;
            _pathProvider = pathProvider;
            _fileAccess = fileAccess;
            _dataSigner = dataSigner;
            _imageCompressor = imageCompressor;
            _currentUser = currentUser;
        }

        /// <summary>
        /// Uses PhotoQuality.Default.
        /// </summary>
        public void CapturePhoto(string mediaDestinationFilePath)
        {
            CapturePhoto(mediaDestinationFilePath, PhotoQuality.Default);
        }

        public void CapturePhoto(string mediaDestinationFilePath, PhotoQuality photoQuality)
        {
            _tempPath = _pathProvider.TemporaryPublicImageFilePath;
            _log.WithCustomProperty("_tempPath", _tempPath).Debug("capture media temp path");

            _mediaDestinationFilePath = mediaDestinationFilePath;

            _encryptKey = _currentUser.EncryptionKey;

            //Image quality Setting
            _photoQuality = photoQuality;

            _environmentFuncs.OpenCamera(_tempPath);
        }

        public string FileExtension => "jpg";

        /// <summary>
        /// Parameters are inserted unescaped, so callers wrap strings in quotes.
        /// </summary>
        private void InvokeCallback(string methodName, string parameters)
        {
            string script = string.Format(CultureInfo.InvariantCulture, "OBDETEC.CLIENT.{0}({1});", methodName, parameters);
            _evalPlugin.ExecuteScript(script);
        }

        /// <summary>
        /// Fields are reset on every outcome, and the page callback is always sent. It carries ''
        /// when capture failed or storing threw.
        /// </summary>
        public void PhotoCaptured(bool isSuccess)
        {
            string fileName;
            try
            {
                fileName = CopyCapturedMediaFile(isSuccess);
            }
            catch (Exception exc)
            {
                // A failed compression, signing or encryption still removes the plain image and
                // reports an empty file name.
                _log.Error(exc, "Error occurred when trying to store captured image {filePath}", _tempPath);
                _fileAccess.DeleteFile(_tempPath);
                fileName = string.Empty;
            }
            _tempPath = null;
            _mediaDestinationFilePath = null;
            _photoQuality = PhotoQuality.Default;

            string escapedFilename = string.Format(CultureInfo.InvariantCulture, "'{0}'", fileName);
            InvokeCallback("MediaRecorder.mediaCaptured", escapedFilename);
        }

        /// <summary>
        /// Compression runs in place first, so both the signature and the encrypted file cover the
        /// compressed bytes. A fresh read stream is opened for encryption, so it starts from the
        /// beginning after the signing pass.
        /// </summary>
        private string CopyCapturedMediaFile(bool isSuccess)
        {
            if (isSuccess)
            {
                _imageCompressor.Compress(_tempPath, _photoQuality);
                
                //copy MAC File
                using (var file = _fileAccess.OpenRead(_tempPath))
                {
                    using (var destination = _fileAccess.Create(_mediaDestinationFilePath + ".hmac512"))
                    {
                        // Encoding.Unicode gives UTF-16, two bytes per character. An id "ab"
                        // therefore puts 4 bytes in front of the signature.
                        var interviewerIdAsBytes = Encoding.Unicode.GetBytes(_currentUser.InterviewerId);
                        destination.Write(interviewerIdAsBytes, 0, interviewerIdAsBytes.Length);
                        byte[] hash = _dataSigner.Sign(_currentUser.GetSigningKey(), file);
                        destination.Write(hash, 0, hash.Length);
                    }
                }

                //copy encrypted file
                using (var file = _fileAccess.OpenRead(_tempPath))
                {
                    using (var destination = _fileAccess.Create(_mediaDestinationFilePath))
                    {
                        _encryptionFacade.Encrypt(_encryptKey, file, destination);
                    }
                }
            }

            // The plain image is removed on success and failure alike. An IOException here is only
            // logged, so a stored photo is still reported.
            try
            {
                _fileAccess.DeleteFile(_tempPath);
            }
            catch (IOException exc)
            {
                _log.Error(exc, "Error occurred when trying to remove temp capture image {filePath}", _tempPath);
            }

            if (!isSuccess)
            {
                return string.Empty;
            }
            // Only the file name is returned, without its folder.
            return _fileAccess.GetFileName(_mediaDestinationFilePath);
        }
    }
}
