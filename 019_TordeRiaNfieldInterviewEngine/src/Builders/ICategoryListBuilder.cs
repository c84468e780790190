/*
 * Builds the CategoryList content of a paragraph from category groups. It also holds paragraphs,
 * constraints and rendering directives, and carries a list id and a display hint.
 */
using System.Collections.Generic;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.Builders
{
    internal interface ICategoryListBuilder :
        IParagraphContentBuilder<CategoryList>, IParagraphContentBuilder, IConstraintContainer,
        IParagraphBuilderContainer, IRenderingDirectivesContainer
    {
        /// <summary>
        /// Each group gets its own category order here, while GroupOrder applies to the list of
        /// groups.
        /// </summary>
        ICategoryGroupBuilder AddGroup(Order CategoryOrder);
        ICategoryGroupBuilder CurrentGroup { get; }
        string DisplayHint { get; }
        string ListId { get; }
        Order GroupOrder { get; }
        /// <summary>
        /// Gives all groups added so far; CurrentGroup is the one that category calls work on.
        /// </summary>
        IEnumerable<ICategoryGroupBuilder> CategoryGroups { get; }
    }
}
