/*
 * Block exposing header metadata: parser id and version, quick code version, source file name, and
 * a long variable table position.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    internal interface IHeaderBlock : IBlock
    {
        int ParserId { get; }

        string QuickCodeVersion { get; }

        string SourceFileName { get; }

        string ParserVersion { get; }

        long VariableTablePosition { get; }
    }
}
