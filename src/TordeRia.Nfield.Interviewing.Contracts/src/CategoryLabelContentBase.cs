/*
 * Base for paragraph content that can label a category, pointing to that category.
 */
namespace TordeRia.Nfield.Interviewing.Contracts.Data
{
    public abstract class CategoryLabelContentBase : ParagraphContentBase
    {
        public Category Category { get; set; }
    }
}
