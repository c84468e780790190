/*
 * Declares a builder for a category list. It is paragraph content, a constraint and paragraph
 * holder and a rendering-directives holder. It adds category groups and exposes list id, display
 * hint, answer order and group order.
 */
using TordeRia.Nfield.InterviewEngine.QuickCode;
using System.Collections.Generic;

namespace TordeRia.Nfield.InterviewEngine.Builders
{
    internal interface ICategoryListBuilder : IParagraphContentBuilder<CategoryList>, IConstraintContainer, IParagraphBuilderContainer, IRenderingDirectivesContainer
    {
        ICategoryGroupBuilder AddGroup(IOrderedBlock categoryOrder);

        ICategoryGroupBuilder CurrentGroup { get; }

        string DisplayHint { get; }

        string AnswerOrder { get; set; }

        string ListId { get; }

        IOrderedBlock GroupOrder { get; }

        IEnumerable<ICategoryGroupBuilder> CategoryGroups { get; }
    }
}
