/*
 * Adapts the engine's sound-recorder callbacks to the client's ICapiSoundRecorder. Each call is
 * forwarded synchronously with its position, length and text argument, and the cancellation token
 * is ignored. An already completed task is returned, so any waiting happens inside the client
 * recorder before the task is handed back.
 */
using System.Threading;
using System.Threading.Tasks;
using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.Nfield.InterviewEngine;
using Nfield.Capi.Client.Core.Media;

namespace Nfield.Capi.Client.Core.Interviewing
{
    [Binding(typeof(ISoundRecorder), Behavior = BindingBehavior.Singleton)]
    public class InterviewSoundRecorder : ISoundRecorder
    {
        private readonly ICapiSoundRecorder _capiSoundRecorder;
        
        public InterviewSoundRecorder(ICapiSoundRecorder capiSoundRecorder)
        {
            Ensure.ArgumentNotNull(capiSoundRecorder, "capiSoundRecorder");
            
            _capiSoundRecorder = capiSoundRecorder;
        }

        public Task ExecuteAsync(int position, int length, string argument, CancellationToken cancellationToken)
        {
            Unused.Parameter(cancellationToken);
            _capiSoundRecorder.Execute(position, length, argument);
            return Task.CompletedTask;
        }

        public Task UndoExecuteAsync(int position, int length, string action, CancellationToken cancellationToken)
        {
            Unused.Parameter(cancellationToken);
            _capiSoundRecorder.UndoExecute(position, length, action);
            return Task.CompletedTask;
        }
    }
}
