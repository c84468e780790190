/*
 * Block that rearranges blocks using block and argument factories.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public interface ICompoundBlock : IBlock
    {
        void RearrangeBlocks(IBlockFactory blockFactory, IArgumentFactory argumentFactory);
    }
}
