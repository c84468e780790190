/*
 * Block for BlockType.CallInit that reads nothing beyond its line number; it can also be built so
 * that it points at a given block.
 */
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    [BlockDefinition(BlockType.CallInit)]
    internal sealed class CallInitBlock : BlockBase, ICallInitBlock
    {
        public override BlockType BlockType => BlockType.CallInit;

        public CallInitBlock()
        {
        }

        /// <summary>
        /// Sets only this block's own links: its parent becomes the target's parent and its next
        /// node becomes the target, so moving on from this block lands on returnTo.
        /// </summary>
        public CallInitBlock(IBlock returnTo)
        {
            Ensure.ArgumentNotNull(returnTo, "returnTo");
            ParentNode = returnTo.Parent;
            NextNode = (ILinkedDocumentNode<IBlock>) returnTo;
        }
    }
}
