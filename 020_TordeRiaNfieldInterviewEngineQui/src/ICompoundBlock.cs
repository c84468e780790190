/*
 * A block with children, which can reorder its child blocks through RearrangeBlocks.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public interface ICompoundBlock : IBlock
    {
        void RearrangeBlocks();
    }
}
