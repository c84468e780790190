/*
 * Stops the audio manager's global recording; this cmdlet takes no parameters.
 */
using Nfield.Capi.Client.Core.Media;

using TordeRia;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    [CmdletDefinition("StopGlobalRecording")]
    internal sealed class StopGlobalRecordingCmdlet : CmdletBase
    {
        private readonly IAudioManager _audioManager;

        public StopGlobalRecordingCmdlet(IAudioManager audioManager)
        {
            Ensure.ArgumentNotNull(audioManager, nameof(audioManager));

            _audioManager = audioManager;
        }

        protected override void Execute()
        {
            _audioManager.StopGlobalRecording();
        }
    }
}
