/*
 * Undo record holding a set of global UI options; undoing hands them back to the rendering
 * directives registry of the given context and finishes synchronously.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ProtoBuf;
using TordeRia.Nfield.InterviewEngine.Helpers;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
	[ProtoContract(AsReferenceDefault = true)]
    internal sealed class GlobalOptionsChange: ChangeItemBase, IChange
	{
		[ProtoMember(1)]
		private readonly IEnumerable<UIOption> _globalOptions;

		/// <summary>
		/// Used when deserializing; starts with an empty list so an instance with no stored options
		/// passes an empty set rather than null.
		/// </summary>
		public GlobalOptionsChange()
		{
			_globalOptions = new List<UIOption>();
		}

		public GlobalOptionsChange(IEnumerable<UIOption> globalOptions)
		{
			Ensure.ArgumentNotNull(globalOptions, "globalOptions");
			_globalOptions = globalOptions;
		}
		
		public Task UndoAsync(IExecutionContext context, CancellationToken cancellationToken)
		{
			Ensure.ArgumentNotNull(context, "context");
			
			cancellationToken.ThrowIfCancellationRequested();

			var registry = context.GetExtension<IRenderingDirectivesRegistry>();
		    registry.SetGlobalOptions(_globalOptions, true);
			
			return Task.CompletedTask;
		}
    }
}
