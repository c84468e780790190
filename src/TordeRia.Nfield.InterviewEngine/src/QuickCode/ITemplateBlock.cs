/*
 * A compound block naming a template through a text block argument.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public interface ITemplateBlock : ICompoundBlock
    {

        ITextBlockArgument TemplateName { get; }
    }
}
