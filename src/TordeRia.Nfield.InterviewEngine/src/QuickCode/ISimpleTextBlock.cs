/*
 * A block of plain text that can drop its trailing line break.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public interface ISimpleTextBlock : IBlock
    {

        string Text { get; }
        void RemoveTrailingLineBreak();  
    }
}
