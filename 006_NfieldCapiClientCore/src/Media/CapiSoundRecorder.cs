using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Android.App;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Infrastructure;
using Nfield.Capi.Client.Core.Repositories;
using Nfield.Capi.Client.Core.Utilities;
using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.Nfield.InterviewEngine;
using Serilog;

namespace Nfield.Capi.Client.Core.Media
{
    /// <summary>
    /// Singleton with MarshalByRefObject: the interview engine calls Execute and UndoExecute, and
    /// InitializeLifetimeService returns null so the remoting lease never expires.
    /// </summary>
    [Binding(typeof(ISoundRecorder), Behavior = BindingBehavior.Singleton)]
    public class CapiSoundRecorder : MarshalByRefObject, ISoundRecorder
    {
        /// <summary>
        /// Compared case-insensitively; this argument switches *REC off and discards the recording
        /// instead of naming a file.
        /// </summary>
        internal const string DeleteAction = "::DELETE::";

        private readonly IDependencyResolver _dependencyResolver;
        private readonly IAudioManager _audioManager;
        private readonly IPathProvider _pathProvider;
        private readonly ICurrentInterviewRepository _currentInterviewRepository;
        private readonly IFileHelper _fileHelper;

        public CapiSoundRecorder(IDependencyResolver dependencyResolver,
                                 IAudioManager audioManager,
                                 IPathProvider pathProvider,
                                 ICurrentInterviewRepository currentInterviewRepository,
                                 IFileHelper fileHelper)
        {
            Ensure.ArgumentNotNull(dependencyResolver, "dependencyResolver");
            Ensure.ArgumentNotNull(audioManager, "audioManager");
            Ensure.ArgumentNotNull(pathProvider, "pathProvider");
            Ensure.ArgumentNotNull(currentInterviewRepository, "currentInterviewRepository");
            Ensure.ArgumentNotNull(fileHelper, "fileHelper");

            _dependencyResolver = dependencyResolver;
            _audioManager = audioManager;
            _pathProvider = pathProvider;
            _currentInterviewRepository = currentInterviewRepository;
            _fileHelper = fileHelper;
        }

        [SuppressMessage("Microsoft.Security", "CA2123:OverrideLinkDemandsShouldBeIdenticalToBase")]
        public void Execute(int position, int length, string argument)
        {
           // Recorder calls are marshalled to the UI thread, so Execute returns before recording
           // starts or stops, and failures are only logged, never thrown back to the engine.
           _dependencyResolver.Resolve<IRunOnUiThread>().RunOnUiThread(() =>
               {
                 var logger = _dependencyResolver.Resolve<ILogger>();
                    try
                    {
                        if (!string.IsNullOrEmpty(argument) && argument.Equals(DeleteAction, StringComparison.OrdinalIgnoreCase))
                        {
                            logger.Debug("executing disable *REC capture audio");
                            _audioManager.StopAndDeleteGlobalRecording();
                        }
                        else
                        {
                            // Position zero means the end of the recorded range: the global
                            // recording stops and the file is kept.
                            if (position == 0)
                            {
                                _audioManager.StopGlobalRecording();
                            }
                            else
                            {
                                string fileName;
                                if (string.IsNullOrEmpty(argument))
                                {
                                    // Example: position 12, length 30 with no argument gives
                                    // "silent_12L30". The "silent" marker lets the cleaner keep
                                    // these files.
                                    fileName = string.Format(CultureInfo.InvariantCulture, "{0}_{1}L{2}", "silent", position, length);
                                }
                                else
                                {
                                    // The argument becomes part of a file name, so illegal
                                    // characters are stripped first; e.g. key "Q1" at 12, length
                                    // 30 gives "silent_Q1-12L30".
                                    var variableKey = _fileHelper.RemoveIllegalFileNameCharacters(argument);
                                    fileName = string.Format(CultureInfo.InvariantCulture, "{0}_{1}-{2}L{3}", "silent", variableKey, position, length);
                                }

                                var path = _pathProvider.GetPathForCapturedMediaFile(
                                    _currentInterviewRepository.SurveyId,
                                    _currentInterviewRepository.InterviewId, fileName);
                                logger.Debug("executing *REC capture audio, filepath: {0}", path);
                                // The recording is encrypted with the current user's key, so a
                                // user must be signed in when *REC starts.
                                _audioManager.StartGlobalRecording(path, CurrentUser.Current.EncryptionKey);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        logger.Error("*REC Exception: {0}", e);
                    }
                });
            
        }

        [SuppressMessage("Microsoft.Security", "CA2123:OverrideLinkDemandsShouldBeIdenticalToBase")]
        public void UndoExecute(int position, int length, string action)
        {
            // Only undoing a delete matters: it restarts the recording that the delete stopped.
            // Any other undo is ignored.
            if (string.IsNullOrEmpty(action) || !action.Equals(DeleteAction, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            _dependencyResolver.Resolve<IRunOnUiThread>().RunOnUiThread(() =>
            {
                var logger = _dependencyResolver.Resolve<ILogger>();
                try
                {
                    logger.Debug("executing reenable *REC capture audio");
                    _audioManager.RestartGlobalRecording();
                }
                catch(Exception e)
                {
                    logger.Error("*REC Exception: {0}", e);
                }
            });
        }

        [SuppressMessage("Microsoft.Security", "CA2123:OverrideLinkDemandsShouldBeIdenticalToBase")]
        public override object InitializeLifetimeService()
        {
            // Null gives an infinite lease, so the remoted singleton stays reachable for the life
            // of the app.
            return null;
        }
    }
}
