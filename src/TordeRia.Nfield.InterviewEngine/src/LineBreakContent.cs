/*
 * A paragraph content type that adds no members to its base.
 */
namespace TordeRia.Nfield.InterviewEngine
{
    public class LineBreakContent : BasicParagraphContentValueBase
    {

    }
}
