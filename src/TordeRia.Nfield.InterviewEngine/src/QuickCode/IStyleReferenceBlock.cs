/*
 * A block with a style reference argument and a flag marking it as a definition.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public interface IStyleReferenceBlock : IBlock
    {

        bool IsDefinition { get; }

        IArgument StyleReference { get; }
    }
}
