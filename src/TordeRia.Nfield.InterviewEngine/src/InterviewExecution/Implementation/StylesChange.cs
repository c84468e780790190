/*
 * Undo record that stores the styles active before a reload and puts them back as the context's
 * Styles when undone. Every StylesChange counts as the same item, so the change history can find
 * an earlier one on its stack by type alone.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using ProtoBuf;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    [ProtoContract(AsReferenceDefault = true)]
    internal class StylesChange : ChangeItemBase, IChange
    {
        /// <summary>
        /// Serialized as protobuf field 1; it stays null with the parameterless constructor until
        /// deserialization fills it.
        /// </summary>
        [ProtoMember(1)]
        private IEnumerable<Style> _styles;
        public StylesChange()
        { 
        }

        internal StylesChange(IEnumerable<Style> styles)
        {
            _styles = styles;
        }

        public Task UndoAsync(IExecutionContext context, CancellationToken cancellationToken)
        {
            Ensure.ArgumentNotNull(context, "context");

            cancellationToken.ThrowIfCancellationRequested();

            context.Styles = _styles;
            return Task.CompletedTask;
        }

        public override bool IsSameItem(IChange change)
        {
            return change is StylesChange;
        }
    
        public override IChange FindSameItem(IChangeHistory changeHistory)
        {
            return changeHistory.FindSameChangeInChangeStack(this);
        }    
    }
}
