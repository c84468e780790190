/*
 * Declares creation of a category builder within a segment builder, from an id and multiple,
 * not-randomized, checked and open flags.
 */
namespace TordeRia.Nfield.InterviewEngine.Builders
{
    internal interface ICategoryBuilderFactory
    {
        ICategoryBuilder CreateCategoryBuilder(ISegmentBuilder segmentBuilder, string categoryId, bool isMultiple, bool isNotRandomized, bool isChecked, bool isOpen);
    }
}
