/*
 * Abstract paragraph content kind used as the label content of categories.
 */
namespace TordeRia.Nfield.InterviewEngine
{
    public abstract class CategoryLabelContentBase : ParagraphContentBase
    {
        protected CategoryLabelContentBase()
        {
        }
    }
}
