/*
 * Creates a category builder for a screen from a category id and the multiple, not-randomized and
 * checked flags.
 */
namespace TordeRia.Nfield.InterviewEngine.Builders
{
    internal interface ICategoryBuilderFactory
    {
        ICategoryBuilder CreateCategoryBuilder(IScreenBuilder screenBuilder, string categoryId, bool isMultiple,
                                               bool isNotRandomized, bool isChecked);
    }
}
