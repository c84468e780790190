/*
 * Undo entry for a sound recorder action, holding the position, length and action needed to
 * reverse it. Undo asks the recorder to reverse the action, unless the interview is moving to its
 * beginning.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.Helpers;
using ProtoBuf;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    [ProtoContract(AsReferenceDefault = true)]
    internal sealed class RecordingChange : ChangeItemBase, IChange
    {
        /// <summary>
        /// Not serialized; it is supplied by a constructor in either case.
        /// </summary>
        private readonly ISoundRecorder _soundRecorder;

        [ProtoMember(1)]
        private readonly int _position;

        [ProtoMember(2)]
        private readonly int _length;

        [ProtoMember(3)]
        private readonly string _action;

        public RecordingChange()
        {
            // When the object is built without arguments, as for deserialization, the recorder
            // comes from the static resolver because it is not part of the serialized data.
            _soundRecorder = ProtobufDeserializationStatic.Resolver.Resolve<ISoundRecorder>();
        }

        public RecordingChange(ISoundRecorder soundRecorder, int position, int length, string action)
        {
            Ensure.ArgumentNotNull(soundRecorder, "soundRecorder");
            _soundRecorder = soundRecorder;
            _position = position;
            _length = length;
            _action = action;
        }

        public async Task UndoAsync(IExecutionContext context, CancellationToken cancellationToken)
        {
            Ensure.ArgumentNotNull(context, "context");

            var position = context.GetExtension<IPosition>();
            // When moving to the beginning, the recorder action is not reversed.
            if (position.MovingToBeginning)
            {
                return;
            }
            await _soundRecorder.UndoExecuteAsync(_position, _length, _action, cancellationToken);
        }
    }
}
