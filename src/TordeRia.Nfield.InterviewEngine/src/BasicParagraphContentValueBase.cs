/*
 * Abstract base for paragraph content values; it declares no members of its own.
 */
namespace TordeRia.Nfield.InterviewEngine
{
    public abstract class BasicParagraphContentValueBase
    {
        protected BasicParagraphContentValueBase()
        {
        }
    }
}
