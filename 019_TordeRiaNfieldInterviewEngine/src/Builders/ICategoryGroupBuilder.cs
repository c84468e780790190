/*
 * Collects the categories and labels of one group in a category list and builds the CategoryGroup
 * with a randomizer.
 */
using System.Collections.Generic;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.Builders
{
    internal interface ICategoryGroupBuilder : IParagraphBuilderContainer
    {
        /// <summary>
        /// Returns the new category builder, which is also a paragraph container that the caller
        /// fills with the category's content.
        /// </summary>
        ICategoryBuilder AddCategory(bool isMultiple, bool isNotRandomized, string categoryId, bool isChecked);
        void AddLabel(LabelPosition position);
        CategoryGroup Build(IRandomizer randomizer);
        /// <summary>
        /// The order of categories inside this group, set when the group is created.
        /// </summary>
        Order CategoryOrder { get; }
        IEnumerable<ICategoryBuilder> Categories { get; }
    }
}
