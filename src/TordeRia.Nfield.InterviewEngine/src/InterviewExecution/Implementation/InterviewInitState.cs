/*
 * Reports whether execution is inside an init block. It finds the init block for the current block
 * and looks up that block's executing instance by execution id. It returns that instance's Active
 * flag.
 */
using TordeRia.Nfield.InterviewEngine.BlockRenderers;
using TordeRia.Nfield.InterviewEngine.DependencyInjection;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
	[Binding(typeof(IExecutionContextExtension), AllowMultipleBindings = true)]
	internal sealed class InterviewInitState : ExecutionContextExtensionBase<IInterviewInitState>,
		IInterviewInitState
	{
		private readonly IBlockFinder _blockFinder;

		public InterviewInitState(IBlockFinder blockFinder)
		{
			_blockFinder = blockFinder;
		}

		public bool IsInInitBlock
		{
			get
			{
				var initBlock = _blockFinder.FindInitBlock(ExecutionContext.CurrentBlock);
				if (initBlock != null)
				{
					var executingBlockContainer = ExecutionContext.GetExtension<IExecutingBlockContainer>();
					var executingBlock = executingBlockContainer.GetExecutingBlock(initBlock.ExecutionId);
					if (executingBlock != null)
					{
						return executingBlock.Active;
					}
				}

				// False when no init block exists or it has no executing instance.
				return false;
			}
		}
	}
}
