/*
 * A header block reporting the parser id and version, the QuickCode version, the source file name
 * and the variable table's long position.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public interface IHeaderBlock : IBlock
    {

        int ParserId { get; }

        string QuickCodeVersion { get; }

        string SourceFileName { get; }

        string ParserVersion { get; }

        long VariableTablePosition { get; }

    }
}
