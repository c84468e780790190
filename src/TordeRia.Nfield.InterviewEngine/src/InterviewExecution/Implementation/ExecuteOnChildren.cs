/*
 * Runs a caller-supplied action on each child block beneath a given block and picks the next block
 * from the action's result. A Block result asks that child's renderer which block to enter. Other
 * results move to the next sibling, and when a branch runs out the walk climbs through the
 * parents, asking each renderer for a way forward, until it reaches the given block. Stop and
 * Break end the walk at once, while StopAndUnwind consults the remaining ancestors' renderers
 * first.
 */
using System;
using System.Threading;
using TordeRia.Nfield.InterviewEngine.BlockRenderers;
using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.StructuredDocuments;
using System.Threading.Tasks;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation {

	[Binding(typeof(IExecutionContextExtension), AllowMultipleBindings = true)]
	internal class ExecuteOnChildren : ExecutionContextExtensionBase<IExecuteOnChildren>, IExecuteOnChildren
	{
		private readonly IBlockRendererRegistry _blockRendererRegistry;

		public ExecuteOnChildren (IBlockRendererRegistry blockRendererRegistry)
		{
			Ensure.ArgumentNotNull (blockRendererRegistry, "blockRendererRegistry");

			_blockRendererRegistry = blockRendererRegistry;
		}

		public async Task ExecuteAsync(IBlock block, Func<IDocumentElement<IBlock>, Task<ChildExecuteResult>> actionToPerform, IDocumentElement<IBlock> startBlock, CancellationToken cancellationToken)
		{
			Ensure.ArgumentNotNull(block, "block");
			Ensure.ArgumentNotNull(actionToPerform, "actionToPerform");

			// A supplied startBlock resumes the walk part way through; a block with no children
			// never enters the loop.
			var subBlock = startBlock ?? block.FirstChild;

			while (subBlock != null)
			{
				// Execute block
				var executeResult = await actionToPerform(subBlock);
				
				// Break ends the walk over the children as Stop does, without waiting for input.
				if (executeResult == ChildExecuteResult.Stop || executeResult == ChildExecuteResult.Break) {
					break;
				}

				if (executeResult == ChildExecuteResult.StopAndUnwind) {
					// When an ancestor's renderer returns a block, the climb continues from that
					// block's parent rather than stopping there.
					while (true) {
						subBlock = subBlock.Parent;
						if (subBlock == null || subBlock.Element == null || subBlock.Element == block)
							break;

						var unwindRenderer = _blockRendererRegistry.GetRendererForBlockType(subBlock.Element.BlockType);
						var unwindNextBlock = await unwindRenderer.NextBlockAsync(subBlock.Element, ExecutionContext, true, cancellationToken);
						if (unwindNextBlock != null)
							subBlock = unwindNextBlock;
					}
					break;
				}

				// Select next block to execute
				IDocumentElement<IBlock> nextBlock;
				if (executeResult == ChildExecuteResult.Block) {
					// Go into block
					var renderer = _blockRendererRegistry.GetRendererForBlockType(subBlock.Element.BlockType);
					nextBlock = await renderer.NextBlockAsync(subBlock.Element, ExecutionContext, false, cancellationToken);
				} else {
					// Continue with next sibling
					nextBlock = subBlock.NextSibling;
				}

				// Find the block that determines how we should move forward
				while (nextBlock == null) {
					subBlock = subBlock?.Parent;
					if (subBlock == null || subBlock.Element == null || subBlock.Element == block)
						break;

					IBlockRenderer renderer;
					bool fromList;
					// For a category list parent, the block it returns is consulted in turn, until
					// a block that is not a category list supplies the next block.
					do {
						renderer = _blockRendererRegistry.GetRendererForBlockType(subBlock.Element.BlockType);
						fromList = subBlock.Element.BlockType == BlockType.CategoryList;
						nextBlock = await renderer.NextBlockAsync(subBlock.Element, ExecutionContext, true, cancellationToken);
						if (fromList)
							subBlock = nextBlock;
					} while (fromList);
				}

				subBlock = nextBlock;
			}
		}
	}
}
