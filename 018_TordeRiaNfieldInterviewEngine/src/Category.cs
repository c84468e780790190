using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace TordeRia.Nfield.InterviewEngine
{
    /// <summary>
    /// The answer category to a given question
    /// </summary>
    public class Category
    {
        /// <summary>
        /// Identifies the category
        /// </summary>
        public string CategoryId { get; set; }

        /// <summary>
        /// The answer constraints
        /// </summary>
        public IEnumerable<Constraint> Constraints { get; set; }

        /// <summary>
        /// The category label (question, scale point description, category point description...), can contain
        /// any mixture of text, images and various other constructs
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures")]
        public IEnumerable<Label<CategoryLabelContentBase>> Labels { get; set; }

        /// <summary>
        /// The answer given by the respondent or interviewer in reply to a single category item
        /// </summary>
        public Answer Answer { get; set; }
    }
}
