/*
 * Stops the audio manager's global recording. Execute takes no parameters and delegates to
 * StopGlobalRecording, and the constructor rejects a null audio manager.
 */
using Nfield.Capi.Client.Core.Media;
using Nfield.Capi.Client.Core;
using Nfield.Capi.Client.Core.Commands;
using Ensure = TordeRia.Ensure;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{

    [CmdletDefinition(CmdletTokens.StopGlobalRecording)]
    internal sealed class StopGlobalRecordingCmdlet : CmdletBase
    {
        private readonly IAudioManager _audioManager;

        public StopGlobalRecordingCmdlet(
            IAudioManager audioManager)
        {
            Ensure.ArgumentNotNull(audioManager, "audioManager");
            _audioManager = audioManager;
        }

        protected override void Execute()
        {
            _audioManager.StopGlobalRecording();
        }
    }
}
