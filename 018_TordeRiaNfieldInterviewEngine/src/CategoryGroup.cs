using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace TordeRia.Nfield.InterviewEngine
{
    /// <summary>
    /// CategoryList group with different layout for each group
    /// </summary>
    public class CategoryGroup
    {
        /// <summary>
        /// Category group ID
        /// </summary>
        public string CategoryGroupId { get; set; }
        /// <summary>
        /// The category group label (question, group description...), can contain
        /// any mixture of text, images and various other constructs
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures")]
        public IEnumerable<Label<BasicParagraphContent>> Labels { get; set; }

        /// <summary>
        /// Cateories in the group
        /// </summary>
        public IEnumerable<Category> Categories { get; set; }
    }
}
