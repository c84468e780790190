/*
 * Declares a builder for a group of categories. Categories and labels are added to it, and the
 * added categories and the ordering block can be read back. Build produces the CategoryGroup.
 */
using TordeRia.Nfield.InterviewEngine.QuickCode;
using System.Collections.Generic;

namespace TordeRia.Nfield.InterviewEngine.Builders
{
    internal interface ICategoryGroupBuilder : IParagraphBuilderContainer
    {
        ICategoryBuilder AddCategory(bool isMultiple, bool isNotRandomized, string categoryId, bool isChecked, bool isOpen);

        void AddLabel(LabelPosition position);

        CategoryGroup Build();

        IOrderedBlock CategoryOrder { get; }

        IEnumerable<ICategoryBuilder> Categories { get; }
    }
}
