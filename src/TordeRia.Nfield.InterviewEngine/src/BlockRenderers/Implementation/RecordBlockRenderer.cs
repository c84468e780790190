/*
 * Runs a sound recording for a record block and logs it. The block's record position supplies a
 * start and a length, and an optional file name is evaluated from the block's argument. The
 * recorder runs with these values, and a recording change built from the same values is then added
 * to the current position's change history.
 */
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{

    [BlockRendererDefinition(BlockType.Record)]
    internal sealed class RecordBlockRenderer : CompoundBlockRendererBase<IRecordBlock>
    {
        #region Fields

        private readonly IArgumentHelper _argumentHelper;
        private readonly IChangeFactory _changeFactory;
        private readonly ISoundRecorder _recorder;

        #endregion

        #region Ctor

        public RecordBlockRenderer(IBlockRendererRegistry blockRendererRegistry, IArgumentHelper argumentHelper,
            IChangeFactory changeFactory, ISoundRecorder recorder)
            : base(blockRendererRegistry)
        {
            Ensure.ArgumentNotNull(argumentHelper, "argumentHelper");
            Ensure.ArgumentNotNull(changeFactory, "changeFactory");
            Ensure.ArgumentNotNull(recorder, "recorder");
            _argumentHelper = argumentHelper;
            _changeFactory = changeFactory;
            _recorder = recorder;
        }

        #endregion

        protected override async Task<bool> RenderAsync(IRecordBlock block, IExecutionContext context, System.Threading.CancellationToken cancellationToken)
        {
            Ensure.ArgumentNotNull(block, "block");
            Ensure.ArgumentNotNull(context, "context");

            var evaluatorContext = context.GetExtension<IEvaluatorContext>();

            // Both start and length stay 0 when no record position is found for the block.
            int position = 0;
            int length = 0;
            var executingBlockContainer = context.GetExtension<IExecutingBlockContainer>();

            var field = executingBlockContainer.GetCurrentRecordPosition(block);
            if (field != null)
            {
                position = field.Position;
                length = field.Length;
            }

            string fileName = null;
            if (block.FileName != null)
            {
                // Without a file name argument, the recorder and the change both receive null.
                fileName = _argumentHelper.GetTextArgumentValue(evaluatorContext, block.FileName);
            }

            await _recorder.ExecuteAsync(position, length, fileName, cancellationToken);

            var pos = context.GetExtension<IPosition>();
            // The change is added only after the recorder finishes, so an exception from
            // ExecuteAsync leaves the change history untouched.
            pos.Current.ChangeHistory.Add(_changeFactory.CreateRecordingChange(_recorder, position, length, fileName));

            // The result is false whether or not a record position or file name was found.
            return false;
        }
    }
}
